/*
 * Defines small data holders: a description and filter pair, a layout size record with rotation,
 * size, text and a list of layout Guids, and a set of per-medium access records chosen by access
 * mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using FenraRia.UI.PlayerAccessor.Control_Utility;
using FenraRia.UI.PlayerAccessor.Utilities;
using ZennoLix.Device;
using ZennoLix.Utility;
using System.Drawing;

namespace FenraRia.UI
{
    public struct FilterInfo
    {
        public string Filter;
        public string Description;

        /// <summary>
        /// Arguments come description first and filter second, the reverse of the field order.
        /// </summary>
        public FilterInfo(string desc, string filt)
        {
            Filter = filt;
            Description = desc;
        }
    }

    public class LayoutSizeInfo
    {
        public int ScreenRotation;
        public System.Drawing.Size Size = new System.Drawing.Size();
        public string Description = string.Empty;
        public List<Guid> LayoutList = new List<Guid>();               
    }
    public class MediaInfos
    {
        public AccessInfo CF = new AccessInfo();
        public AccessInfo USB = new AccessInfo();
        public AccessInfo Network = new AccessInfo();
        /// <summary>
        /// Network, USB and CF return the stored instance, so edits made through it persist; any
        /// other mode gets a new AccessInfo on each call, and edits to it are lost.
        /// </summary>
        public AccessInfo GetAccessInfo(AccessMode mode)
        {
            switch (mode)
            {
                case AccessMode.Network: return Network;
                case AccessMode.USB: return USB;
                case AccessMode.CF: return CF;
                default: return new AccessInfo();
            }
        }
    }  
}
