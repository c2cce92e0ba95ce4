/*
 * One cloud menu entry, kept as plain settable properties; MyTabbedPage treats HideMenu and
 * NeedScape as set only when they equal 1.
 */
namespace DalvaRia.Common
{
    /// <summary>
    /// 云端菜单项
    /// </summary>
    public class AppMenu
    {
        public int FID { get; set; }
        public int ID { get; set; }
        public int HideMenu { get; set; }
        public int NeedCookie { get; set; }
        public int NeedTitle { get; set; }
        public int NeedScape { get; set; }
        public float Sort { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string OriginalUrl { get; set; }
        public string Prog1 { get; set; }
        public string Prog2 { get; set; }
        public string Prog3 { get; set; }
    }
}
