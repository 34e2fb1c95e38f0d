/*
 * Static helpers that read the local host name and its addresses through DNS, and list the
 * computer names visible through the Windows WinNT directory provider.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;

namespace ElbeBex.DeviceBrowser
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Получить имя текущего компьютора
        /// </summary>
        public static string CurrentHostName => Dns.GetHostName();

        /// <summary>
        /// получить всех из сети windows
        /// </summary>
        public static List<string> ListNetworkComputers()
        {
            var net = new List<string>();
            var root = new DirectoryEntry("WinNT:");
            // Walks two levels: the root's children are domains or workgroups, and their children
            // are the machines and other objects within each.
            foreach (DirectoryEntry workgroup in root.Children)
            {
                foreach (DirectoryEntry computer in workgroup.Children)
                {
                    // Keeps entries whose schema class name contains "computer", ignoring case;
                    // any directory error is not caught here and reaches the caller.
                    if (computer.SchemaClassName.ToLower().Contains("Computer".ToLower()))
                    {
                        net.Add(computer.Name);
                    }
                }
            }
            return net;
        }

        /// <summary>
        /// получить IP адреса локального компьютера
        /// </summary>
        public static string[] GetLocalAddress() => Dns.GetHostEntry(Dns.GetHostName()).AddressList.Select(a=>a.ToString()).ToArray();
    }
}
