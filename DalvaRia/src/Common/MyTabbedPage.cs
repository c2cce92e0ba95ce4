/*
 * Tracks which tab is shown and copies that tab's menu entry flags into two bindable properties.
 * Both a page change and a newly assigned appMenus list run ApplyCurrentMenu. It finds the current
 * page's position in Children and stores it in iCurTabIndex. It then sets IsHidden and NeedScape
 * to true where the entry at that position has HideMenu or NeedScape equal to 1, and to false
 * otherwise. Tabs and menu entries are matched only by position, so the list must follow tab
 * order.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalvaRia.Common
{
    /// <summary>
    /// 底部菜单页: 记录当前菜单序号, 并按当前菜单设置是否隐藏菜单栏(IsHidden)和是否横屏(NeedScape)
    /// </summary>
    public class MyTabbedPage : TabbedPage
    {
        public static readonly BindableProperty IsHiddenProperty = BindableProperty.Create(nameof(IsHidden), typeof(bool), typeof(MyTabbedPage), false);

        public static readonly BindableProperty NeedScapeProperty = BindableProperty.Create(nameof(NeedScape), typeof(bool), typeof(MyTabbedPage), false);

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public bool NeedScape
        {
            get { return (bool)GetValue(NeedScapeProperty); }
            set { SetValue(NeedScapeProperty, value); }
        }

        public int iCurTabIndex;

        List<AppMenu> menus;

        public List<AppMenu> appMenus
        {
            get { return menus; }
            set
            {
                menus = value;
                ApplyCurrentMenu();
            }
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            ApplyCurrentMenu();
        }

        //菜单未赋值前(CreatMenu 先添加页面)不处理
        void ApplyCurrentMenu()
        {
            int index = Children.IndexOf(CurrentPage);
            if (index < 0)
            {
                return;
            }
            iCurTabIndex = index;
            // With no list, or with fewer entries than tabs, the flags keep the values they were
            // last set to.
            if (menus != null && index < menus.Count)
            {
                IsHidden = menus[index].HideMenu == 1;
                NeedScape = menus[index].NeedScape == 1;
            }
        }
    }
}
