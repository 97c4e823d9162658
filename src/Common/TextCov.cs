/*
 * Text helpers for mail display. They escape plain text into HTML, rename html and body tags to
 * div, pull a display name from an address string, and convert HTML to plain text by walking
 * HTMLScanner tokens. The conversion tracks open style and pre tags and writes output through
 * Append, which limits runs of newlines using a static counter shared by every call.
 */
using System;
using System.Linq;
using System.Text;

namespace Wellevio {
	public class TextCov {

		/// <summary>
		/// Returns the text before '&lt;', or, when the string starts with a quote, the text up to
		/// the next quote. Example: "\"A B\" &lt;x&gt;" gives A B, and A B &lt;x&gt; also gives A B
		/// after trimming.
		/// </summary>
		public static string GetAddressName (string szFullVerison) {
			StringBuilder sbName = new StringBuilder(1024);
			szFullVerison = szFullVerison.TrimStart((char[])null);
			szFullVerison = szFullVerison.TrimEnd((char[])null);
			bool bBegin = false;
			foreach (char c in szFullVerison) {
				if (c == '<') break;
				if (c != '"')
					bBegin = true;
				if (c == '"') {
					if (bBegin)
						break;
					bBegin = true;
					continue;
				}
				if (bBegin && c != '\"')
					sbName.Append(c);
			}
			return sbName.ToString().Trim();
		}

		public static string TranslateTime(string szTime){
			return szTime;
		}

		/// <summary>
		/// convert pain text to html
		/// </summary>
		/// <param name="szText"></param>
		/// <returns></returns>
		public static string TranslateHTML(string szText) {
			StringBuilder sb = new StringBuilder(1024);
			foreach (char c in szText)  
			{
				if (c == '<') sb.Append("&lt;");
				else if (c == '>') sb.Append("&gt;");
				else if (c == '&') sb.Append("&amp;");
				else if (c == '\"') sb.Append("&quot;");
				else sb.Append(c);
			}
			return sb.ToString();
		}

		public static string ReplaceBody(string bodyir) {
			if (bodyir != null) {
				string goodbyestr = bodyir;
				// Only all-upper and all-lower spellings are replaced. Opening tags keep their
				// attributes because only the "<html" or "<body" prefix is rewritten.
				goodbyestr = goodbyestr.Replace("<HTML", "<DIV");
				goodbyestr = goodbyestr.Replace("<html", "<DIV");
				goodbyestr = goodbyestr.Replace("</HTML>", "</DIV>");
				goodbyestr = goodbyestr.Replace("</html>", "</DIV>");
				goodbyestr = goodbyestr.Replace("<BODY", "<DIV");
				goodbyestr = goodbyestr.Replace("<body", "<DIV");
				goodbyestr = goodbyestr.Replace("</BODY>", "</DIV>");
				goodbyestr = goodbyestr.Replace("</body>", "</DIV>");

				return goodbyestr;
			}
			return string.Empty;
		}


		public static string CleanMailAddressString(string str) {
			return str.Replace(',', ';');
		}


		/// <summary>
		/// Each UTF-16 unit above 127 becomes a decimal reference, so 'é' (233) becomes
		/// "&amp;#233;" and a surrogate pair gives two references.
		/// </summary>
		public static string ToAsicc(string szHTML) {
			StringBuilder sb = new StringBuilder(1024);
			foreach (char c in szHTML) {
				int ic = (int)c;
				if (ic > 127) {
					sb.Append("&#");
					sb.Append(ic.ToString());
					sb.Append(";");
					continue;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}


		/// <summary>
		/// Counts newlines appended in a row; a space neither counts nor resets it. The field is
		/// static, so parserHTML2Plain resets it at the start of each conversion.
		/// </summary>
		private static int ReturnCarCnt = 2;
		/// <summary>
		/// Skips "\n" once two are already in a row, and skips any string whose first character
		/// code is above 65200.
		/// </summary>
		private static void Append(StringBuilder aSB, string sNew) {
			if (sNew.Length > 0) {
				char c = sNew[0];
				if (c > 65200)
					return;
			}
			if (sNew.Equals("\n")) {
				if (ReturnCarCnt >= 2)
					return;
				ReturnCarCnt++;
			} else if (!sNew.Equals(" ")) ReturnCarCnt = 0;

			aSB.Append(sNew);
		}

		//convert html to plain text
		public static string parserHTML2Plain(string html) {

			ReturnCarCnt = 0;
			HTMLScanner hs = new HTMLScanner(html);
			// Returns null for null input; the scanner cannot read a null source.
			if (hs == null || html == null)
				return null;

			// content type is html
			int stLevel = 0;
			int preLevel = 0;
			bool needSpace = false;


			string tTag = null;

			StringBuilder sb = new StringBuilder(255);
			string fTag = null;
			char type = HTMLScanner.TT_EOF;
			bool eof = false;

			while (!eof) {
				type = hs.scan(preLevel > 0);

				// Any tag sets needSpace, so a following single-space token is dropped. Style tags
				// raise stLevel, which hides text until the matching end tag, and pre tags make
				// the scanner keep whitespace.
				if (type == HTMLScanner.TT_TAG_START) {
					needSpace = true;
					string tTag1 = tTag;
					tTag = hs.getTagName();
					if (fTag != null && fTag.Length > 0) {
						tTag = tTag1;
						continue;
					}

					if (tTag != null && tTag.Equals("style")) {
						stLevel++;
						continue;
					}

					//maintain the content of tag "<pre>"
					if (tTag != null && tTag.Equals("pre")) {
						preLevel++;
					}

					// This also covers the synthetic br that the scanner emits for a newline
					// inside pre.
					if (tTag.Equals("br")) {
						Append(sb, "\n");
					} else if (tTag.Equals("h1") ||
						 tTag.Equals("h2") ||
						 tTag.Equals("h3") ||
						 tTag.Equals("h4") ||
						 tTag.Equals("h5") ||
						 tTag.Equals("h6")) {
						Append(sb, "\n");
					}

					continue;
				}


				if (type == HTMLScanner.TT_TAG_END) {
					needSpace = true;
					string ttag = hs.getTagName();
					if (preLevel > 0 && ttag != null && ttag.Equals("pre")) {
						preLevel--;
						preLevel = preLevel < 0 ? 0 : preLevel;
					}

					if (stLevel > 0 && ttag != null && ttag.Equals("style")) {
						stLevel--;
						stLevel = stLevel < 0 ? 0 : stLevel;
					}

					if (fTag != null && fTag.Length > 0) {
						if (fTag.Equals(ttag)) {
							fTag = "";
						}
						break;
					}

					// Closing p, div, table and tr end a line, subject to Append's limit of two
					// newlines in a row.
					if (ttag.Equals("p") ||
						ttag.Equals("div") ||
						ttag.Equals("table") ||
						ttag.Equals("tr")) {
						Append(sb, "\n");
					}
					continue;
				}

				// A TT_SPACE not skipped here falls through to the text branch below, for example
				// the six spaces produced for a tab inside pre.
				if (type == HTMLScanner.TT_SPACE) {
					if (needSpace || stLevel > 0) {
						continue;
					}
				}


				if (type == HTMLScanner.TT_SPACE ||
					type == HTMLScanner.TT_WORD) {
					if (fTag != null && fTag.Length > 0)
						break;
					if (stLevel > 0)
						continue;
					string tValue = hs.getValue();
					// Collapses runs of single-space values into one space; any other value clears
					// needSpace.
					if (String.Compare(tValue, " ") == 0) {
						if (needSpace) {
							continue;
						}
						needSpace = true;
					} else {
						needSpace = false;
					}

					// Newline words from outside pre are dropped, so line breaks come only from
					// tags.
					if (tValue.Equals("\n"))
						continue;

					Append(sb, tValue);
				}
				if (type == HTMLScanner.TT_EOF) {
					eof = true;
					break;
				}
			}

			string ret = sb.ToString();

			return ret;
		}


		/// <summary>
		///  turn some special chars in plain text into HTML-valid expression 
		/// </summary>
		/// <param name="szPlain"></param>
		/// <returns></returns>
		public static string FormatPlainTextSuitableForBroswer(string szPlain) {
			// Each space becomes &nbsp; so runs of spaces survive browser collapsing, a tab
			// becomes four of them, and a newline becomes <br />; CR passes through unchanged.
			StringBuilder sb = new StringBuilder(szPlain.Length);

			foreach (char c in szPlain) {
				if (c == ' ') {
					sb.Append("&nbsp;");
				} else if (c == '\n') {
					sb.Append("<br />");
				} else if (c == '\t') {
					sb.Append("&nbsp;");
					sb.Append("&nbsp;");
					sb.Append("&nbsp;");
					sb.Append("&nbsp;");
				} else if (c == '&') {
					sb.Append("&amp;");
				} else if (c == '<') {
					sb.Append("&lt;");
				} else if (c == '>') {
					sb.Append("&gt;");
				} else if (c == '\"') {
					sb.Append("&quot;");
				} else if (c == '\'') {
					sb.Append("&apos;");
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}





	}
}
