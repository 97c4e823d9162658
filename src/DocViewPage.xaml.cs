/*
 * Shows one isolated-storage file, named by the "fp" query value, as an image, plain text or HTML
 * on a page with three panels. When the page loads, the value is decoded to a path and the file is
 * opened. Its kind is picked from the extension, and ShowDoc reveals the matching panel and fills
 * it from the stream. HTML content is merged into a resource template by FormatMail, whose page
 * colors follow mColorMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;

namespace Wellevio
{
	public partial class DocViewPage : PhoneApplicationPage
	{
		private enum docType { Text, Image, Html, Unknown }
		/// <summary>
		/// Color mode for HTML: 0 gives a black page with white text, and any other value a white
		/// page with black text; the constructor sets it to 0.
		/// </summary>
		int mColorMode;
		public DocViewPage()
		{
            mColorMode = 0;
			InitializeComponent();
			Loaded += new RoutedEventHandler(DocViewPage_Loaded);
		}

		private void DocViewPage_Loaded(object sender, RoutedEventArgs e)
		{
			if (NavigationContext.QueryString.ContainsKey("fp"))
			{
                string fp = NavigationContext.QueryString["fp"];
               
				string filePath = Utility.SpecialBase64Decode(fp);
				
				// Null when the file does not exist, in which case nothing is shown.
				Stream stream = GetFileStream(filePath);
				if (stream != null)
				{
					docType dt = docType.Unknown;
					// Extensions are matched anywhere after the first character and tested in this
					// order, so a name holding both ".png" and ".txt" counts as an image.
					if (filePath.IndexOf(".png") > 0 || filePath.IndexOf(".jpg") > 0)
					{
						dt = docType.Image;
					}
					else if (filePath.IndexOf(".txt") > 0 || filePath.IndexOf(".xml") > 0 || filePath.IndexOf(".xdb") > 0)
					{
						dt = docType.Text;
					}
					else if (filePath.IndexOf(".html") > 0 || filePath.IndexOf(".htm") > 0)
					{
						dt = docType.Html;
					}
					// Unknown extensions are skipped, so ShowDoc never gets docType.Unknown from
					// this caller.
					if (dt != docType.Unknown)
					{
						ShowDoc(stream, dt);
					}
					stream.Close();
				}
			}
		}

		/// <summary>
		/// 通过一个文件路径得到其文件流
		/// </summary>
		/// <param name="filePath">文件路径</param>
		/// <returns>文件流</returns>
		private Stream GetFileStream(string filePath)
		{
			IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
			if (!isf.FileExists(filePath))
				return null;
		    IsolatedStorageFileStream readStream = new IsolatedStorageFileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, isf);
			
			return readStream;
		}

		private void ShowDoc(Stream stream, docType dt)
		{
			switch (dt)
			{
				case docType.Html:
					HtmlPanel.Visibility = Visibility.Visible;
					ImagePanel.Visibility = Visibility.Collapsed;
					TextPanel.Visibility = Visibility.Collapsed;

					string szHtmlTemplate = Utility.GetStringFromFile("/Res/AttachmentTemplate.html");
					
					// The whole file is read into one buffer of the stream's length and decoded
					// with Utility.GB2Unicode before templating.
					byte[] bString = new byte[stream.Length];
					stream.Read(bString, 0, bString.Length);
					string szSource = Utility.GB2Unicode(bString);

					FormatMail(szHtmlTemplate, szSource);
					break;
				case docType.Image:
					HtmlPanel.Visibility = Visibility.Collapsed;
					ImagePanel.Visibility = Visibility.Visible;
					TextPanel.Visibility = Visibility.Collapsed;

					BitmapImage bi = new BitmapImage();
					bi.SetSource(stream);

                    ImageViewer.Source = bi;
					break;
				case docType.Text:
					HtmlPanel.Visibility = Visibility.Collapsed;
					ImagePanel.Visibility = Visibility.Collapsed;
					TextPanel.Visibility = Visibility.Visible;
                    StreamReader reader = new StreamReader(stream);
					TextViewer.Text = reader.ReadToEnd();
					reader.Close();

					break;
				default:
					HtmlPanel.Visibility = Visibility.Collapsed;
					ImagePanel.Visibility = Visibility.Collapsed;
					TextPanel.Visibility = Visibility.Visible;
					TextViewer.Text = "无法显示";
					break;
			}
			stream.Close();
		}
		#region FormatMail
		/// <summary>
		/// 根据模板呆的到邮件的html
		/// </summary>
		private void FormatMail(string szTemplate, string szHTML)
		{
			// Link colors are fixed, while the page colors come from mColorMode; for example, mode
			// 0 fills "#000000" as background and "#ffffff" as text.
			szTemplate = szTemplate.Replace("<!--WELLEVIO_iLinkColor-->", "#3399cc");
			szTemplate = szTemplate.Replace("<!--WELLEVIO_iLinkVisitedColor-->", "#3399cc");

			szTemplate = szTemplate.Replace("<!--WELLEVIO_iPageBackColor-->", GetBackColor());
			szTemplate = szTemplate.Replace("<!--WELLEVIO_iPageTextColor-->", GetFrontColor());


			// The source passes through TextCov.ReplaceBody before it goes in at the content
			// marker, and the finished page passes through TextCov.ToAsicc before NavigateToString
			// renders it.
			szHTML = TextCov.ReplaceBody(szHTML);

			szTemplate = szTemplate.Replace("<!--WELLEVIO_MAIL_CONTENT-->", szHTML);
			HtmlViewer.NavigateToString(TextCov.ToAsicc(szTemplate));
		}

		private string GetBackColor()
		{
			if (mColorMode == 0)
			{
				return "#000000";
			}
			else
			{
				return "#ffffff";
			}
		}
		private string GetFrontColor()
		{
			if (mColorMode == 0)
			{
				return "#ffffff";
			}
			else
			{
				return "#000000";
			}
		}
		#endregion
	}
}
