/*
 * Passes DateTime's local time and date straight through on each read.
 */
using System;

namespace Torrobex.Game {
public static class TimeMgr
{
    public static DateTime Now { get { return DateTime.Now; } }
    public static DateTime Today { get { return DateTime.Today; } }
}
}
