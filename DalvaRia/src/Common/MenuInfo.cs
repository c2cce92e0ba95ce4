/*
 * A list of cloud menu entries whose instance Where filters eagerly, returning a new List rather
 * than a lazy sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalvaRia.Common
{
    /// <summary>
    /// 云端菜单列表
    /// </summary>
    public class MenuInfo : List<AppMenu>
    {
        public List<AppMenu> Where(Func<AppMenu, bool> predicate)
        {
            return Enumerable.Where(this, predicate).ToList();
        }
    }
}
