/*
 * Builds a bottom tab bar from the cloud menu and lets the embedded web pages drive it. The
 * constructor fetches the menu for the app code and turns each entry into an AppMenu. It adds the
 * logged-in user's JSON to URLs that ask for it, then shows the top-level entries as tabs. Web
 * pages send text commands to InvokeMethod to swap in a submenu, push a page, return to login or
 * set a flag in the page. iCurMenuFID works as a stack of the menu levels shown, and Back pops it
 * to restore the previous level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using DalvaRia.Common;
namespace DalvaRia
{
    public class HomePage : MyTabbedPage
    {
        /// <summary>
        /// Every menu entry from the server, across all levels; each set of tabs is picked from it
        /// by FID.
        /// </summary>
        private MenuInfo menuInfo;
        /// <summary>
        /// The user JSON passed to the constructor, reused when submenu URLs are rebuilt.
        /// </summary>
        string strUserJson;
        /// <summary>
        /// Set once a submenu has replaced the top-level tabs; Back uses it to decide whether to
        /// step back a menu level.
        /// </summary>
        bool bIsSecondMenu = false;
        /// <summary>
        /// Stack of FIDs for the menu levels shown, top level first; CreatMenu pushes and Back
        /// pops.
        /// </summary>
        public List<int> iCurMenuFID;

        public HomePage(string data)
        {
            strUserJson = data;
            NavigationPage.SetHasNavigationBar(this, false);
            UnselectedTabColor = Color.FromHex("989898");
            SelectedTabColor = Color.FromHex("1078c1");
            this.On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);//安卓工具栏在底部
            this.On<Android>().SetIsSwipePagingEnabled(false);//安卓禁用滑动
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Sends the third dot-separated segment of the app code, so a code like a.b.c sends c;
            // a code with fewer than three segments throws here.
            dic.Add("AppCode", App.appCode.Split('.')[2]);
            CloudMethod.strApiUrl = App.cloudPath;
            string result = CloudMethod.GetAppMenu(dic);
            // The response must be JSON with a state field. Only state success is read further,
            // and its data field must hold an array of menu objects with every property read below
            // present.
            var jobj = JObject.Parse(result);
            iCurMenuFID = new List<int>();
            if (jobj["state"].ToString() == "success")
            {
                JArray jarr = JArray.Parse(jobj["data"].ToString());
                menuInfo = new MenuInfo();
                for (int i=0;i<jarr.Count;i++)
                {
                    JToken jt = jarr[i];
                    // Url may later gain query parameters, so the server's URL is also kept in
                    // OriginalUrl as the base for rebuilding it.
                    AppMenu appMenu = new AppMenu()
                    {
                        FID=Convert.ToInt32(jt["FID"].ToString()),
                        Icon=jt["Icon"].ToString(),
                        ID=Convert.ToInt32(jt["ID"].ToString()),
                        Name=jt["Name"].ToString(),
                        Sort=float.Parse(jt["Sort"].ToString()),
                        Url=jt["Url"].ToString(),
                        OriginalUrl= jt["Url"].ToString(),
                        Prog1=jt["Prog1"].ToString(),
                        Prog2=jt["Prog2"].ToString(),
                        Prog3=jt["Prog3"].ToString(),
                        HideMenu= Convert.ToInt32(jt["HideMenu"].ToString()),
                        NeedCookie= Convert.ToInt32(jt["NeedCookie"].ToString()),
                        NeedTitle= Convert.ToInt32(jt["NeedTitle"].ToString()),
                        NeedScape= Convert.ToInt32(jt["NeedScape"].ToString())
                    };
                    if (appMenu.NeedCookie==1)
                    {
                        // Uses '&' only when a '?' appears after the first character, so the user
                        // JSON becomes a further parameter rather than a second query string.
                        if (appMenu.Url.IndexOf("?")>0)
                        {
                            appMenu.Url = appMenu.Url + "&userjson=" + HttpUtility.UrlEncode(data);
                        }
                        else
                        {
                            appMenu.Url = appMenu.Url + "?userjson=" + HttpUtility.UrlEncode(data);
                        }
                    }
                    menuInfo.Add(appMenu);
                }
                // Entries with FID 0 form the top level; if there are none, the page is left
                // without tabs.
                List<AppMenu> homes = menuInfo.Where(a=>a.FID==0);
                if (homes.Count > 0)
                {
                    CreatMenu(homes);//初始化主菜单
                }

            }
        }
        /// <summary>
        /// Rebuilds the tabs from the given entries ordered by Sort, each tab a NavigationPage
        /// wrapping a MyContentPage for its URL. The list must not be empty, since its first FID is
        /// read. recordFID is false only when Back restores a level already on the stack, so that
        /// level is not pushed twice.
        /// </summary>
        void CreatMenu(List<AppMenu> homes, bool recordFID = true)
        {
            NeedScape = false;
            if (appMenus != null)
            {
                appMenus.Clear();
            }
            homes = homes.OrderBy(a => a.Sort).ToList();
            if (recordFID)
            {
                // Every caller passes entries that share one FID, so the first entry's FID
                // identifies the level.
                iCurMenuFID.Add(homes[0].FID);
            }
            this.Children.Clear();

            iCurTabIndex = 0;
            for (int i=0;i< homes.Count;i++)
            {
                AppMenu menu = homes[i];
                NavigationPage navigationPage = new NavigationPage(new MyContentPage(this,menu.Url))
                {
                    Title=menu.Name
                };
                // Icons starting with http load from the web; anything else is cut down to its
                // file name and used as a local image.
                if (menu.Icon.IndexOf("http")==0)
                {
                    Uri uri = new Uri(menu.Icon);
                    navigationPage.IconImageSource = ImageSource.FromUri(uri);
                }
                else
                {
                    navigationPage.IconImageSource = Path.GetFileName(menu.Icon);
                }
                this.Children.Add(navigationPage);
            }
            appMenus = homes;
        }
        /// <summary>
        /// Handles a command string from a web page. The checks are separate ifs: ChangeMenu and
        /// LoadUrl match anywhere in the text, while Back2Login and ClearCache must match exactly.
        /// </summary>
        public void InvokeMethod(string method)
        {
            if (method.Contains("ChangeMenu"))//切换菜单
            {
                // Skips the 10-letter command name plus one separator character, so for
                // ChangeMenu:{...} the JSON object starts at index 11.
                string jsonParam = method.Substring(11);
                var jobj = JObject.Parse(jsonParam);
                string smenuName = jobj["title"].ToString();
                // The title picks the first entry with that name, and the new tab set is every
                // entry sharing that entry's FID.
                AppMenu smenu = menuInfo.FirstOrDefault(a=> a.Name==smenuName);
                if (smenu != null)
                {
                    List<AppMenu> semus = menuInfo.Where(a => a.FID == smenu.FID);
                    if (semus.Count>0)
                    {
                        for (int i = 0; i < semus.Count; i++)
                        {
                            // Prog1 lists, comma-separated, the JSON keys whose values are copied
                            // into this entry's URL; e.g. Prog1 "id,type" with JSON holding only
                            // id appends id=<encoded value>.
                            string prog1 = semus[i].Prog1;
                            if (!string.IsNullOrEmpty(prog1))
                            {
                                var progs = prog1.Split(',');
                                string queryString = "&";
                                if (semus[i].OriginalUrl.IndexOf("?")<0)
                                {
                                    queryString = "?";
                                }
                                if (semus[i].NeedCookie == 1)
                                {
                                    queryString = queryString + "userjson=" + HttpUtility.UrlEncode(strUserJson) + "&";
                                }
                                for (int j = 0; j < progs.Length; j++)
                                {
                                    if (jobj.ContainsKey(progs[j]))
                                    {                                        
                                        queryString = queryString + progs[j] + "=" + HttpUtility.UrlEncode(jobj[progs[j]].ToString()) + "&";
                                    }
                                }

                                // A query string still equal to its bare '?' or '&' has length 1,
                                // so the URL is kept as it was when nothing was added.
                                if (queryString.Length > 1)
                                {
                                    queryString = queryString.TrimEnd('&');
                                    semus[i].Url = semus[i].OriginalUrl + queryString;
                                }
                            }
                        }
                        bIsSecondMenu = true;
                        CreatMenu(semus);
                    }
                }
            }
            if (method.Contains("LoadUrl"))//跳转页面
            {
                // Skips LoadUrl plus one separator character, leaving the target URL.
                string url = method.Substring(8);
                if (url.IndexOf("http")!=0)
                {
                    Uri uri = new Uri(((MyContentPage)((NavigationPage)Children[iCurTabIndex]).CurrentPage).Uri);
                    url = uri.Scheme + "://" + uri.Host + ":"+uri.Port + url;
                }
                MyContentPage myContentPage = new MyContentPage(this, url);
                ((NavigationPage)Children[iCurTabIndex]).Navigation.PushAsync(myContentPage);
            }
            if (method=="Back2Login")
            {
                Back2Login();
            }
            // ClearCache sets a flag in the script of the current tab's page.
            if (method == "ClearCache")
            {
                ((MyContentPage)((NavigationPage)Children[iCurTabIndex]).CurrentPage).SetValue();
            }
        }
        /// <summary>
        /// Returns true when the back press was handled here. In a submenu it first pops a pushed
        /// page in the current tab, or else drops the top FID and rebuilds the previous level. At
        /// the top level it only pops pushed pages.
        /// </summary>
        public bool Back()
        {
            bool hadback = false;
            if (bIsSecondMenu)
            {
                // IsHidden comes from the base page; when it is set, back just selects the first
                // tab.
                if (IsHidden)
                {
                    this.CurrentPage = Children[0];
                    hadback = true;
                }
                else
                {
                    bool isBack = false;
                    if (((Children[iCurTabIndex] as NavigationPage).RootPage != (Children[iCurTabIndex] as NavigationPage).CurrentPage))
                    {
                        ((NavigationPage)Children[iCurTabIndex]).Navigation.PopAsync();
                        isBack = true;
                        hadback = true;
                    }
                    if (!isBack)
                    {
                        // Example: the stack [0, 5] becomes [0], the FID 0 entries are rebuilt
                        // without being recorded again, and the submenu flag is cleared because
                        // the top level is back.
                        iCurMenuFID.RemoveAt(iCurMenuFID.Count-1);
                        int curFID = iCurMenuFID.Last();
                        List<AppMenu> homes = menuInfo.Where(a => a.FID == iCurMenuFID.Last());
                        if (homes.Count > 0)
                        {
                            CreatMenu(homes,false);
                            if (curFID == 0)
                            {
                                bIsSecondMenu = false;
                            }
                            hadback = true;
                        }
                    }
                }
            }
            else
            {
                if ((Children[iCurTabIndex] as NavigationPage).RootPage != (Children[iCurTabIndex] as NavigationPage).CurrentPage)
                {
                    ((NavigationPage)Children[iCurTabIndex]).Navigation.PopAsync();
                    hadback = true;
                }
            }
            return hadback;
        }
        /// <summary>
        /// Replaces the whole root with a login page built with clear set; always returns false.
        /// </summary>
        public bool Back2Login()
        {
            bool hadback = false;
            App.Current.MainPage = new MainPage(true);
            return hadback;
        }
    }
}
