/*
 * A menu item that carries a widget Guid and a click handler. The two extra constructors first
 * chain to the basic one, then attach a 20×20 icon built either from a ready BitmapImage or from
 * base64-encoded image bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using ZennoLix.Panda.UI;

namespace FenraRia.UI.ProgramSchedule
{
	sealed public class WidgetMenuItem : MenuItem
	{
		public Guid Id;

		public WidgetMenuItem(Guid id, string header, RoutedEventHandler e)
		{
			this.Id = id;
			this.Header = header;
			this.Click += new RoutedEventHandler(e);
		}
		
		public WidgetMenuItem(Guid id, string header, BitmapImage bmp, RoutedEventHandler e) :
			this(id, header, e)
		{
			Image img = new Image();
			this.Icon = img;
			img.Source = bmp;
			img.Height = 20;
			img.Width = 20;

		}

		// Base64 encoded image
		public WidgetMenuItem(Guid id, string header, string base64, RoutedEventHandler e) :
			this(id, header, e)
		{
			using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
			{
				BitmapImage i = new BitmapImage();
				i.BeginInit();
				// OnLoad makes the bitmap decode fully during EndInit, so the image stays usable
				// after the MemoryStream is disposed at the end of the using block.
				i.CacheOption = BitmapCacheOption.OnLoad;
				i.StreamSource = ms;
				i.EndInit();

				Image img = new Image();
				this.Icon = img;
				img.Source = i;
				img.Height = 20;
				img.Width = 20;
			}

		}
	}
}
