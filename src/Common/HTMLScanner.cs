/*
 * Splits an HTML string into tokens, one per call to scan, which the caller reads back through
 * getValue, getTagName and getAttName. Characters come from getCharFromSource with one pushed-back
 * character of lookahead, and a (char)0 result marks the end of input. mScanStatus works as a
 * small state machine: scanTag moves it into head, script, comment, CDATA, doctype or
 * entity-declaration scanning, and each of these returns to body scanning when it finishes.
 * Comment, CDATA, doctype and entity-declaration sections take two calls: the first returns
 * TT_DATA with the contents, the next returns the matching end token.
 */
using System;
using System.Linq;
using System.Text;

namespace Wellevio {
	class HTMLScanner {

		//Error
		public static readonly char TT_ERROR = '\x0000';
		//end of file
		public static readonly char TT_EOF = '\x0001';
		//tag start
		public static readonly char TT_TAG_START = '\x0002';
		//tag ending
		public static readonly char TT_TAG_END = '\x0003';
		//attribute
		public static readonly char TT_ATTR = '\x0004';
		//a word
		public static readonly char TT_WORD = '\x0005';
		//space
		public static readonly char TT_SPACE = '\x0006';
		//data of a tag, for example <style>ccccc</style>
		public static readonly char TT_DATA = '\x0007';
		//comment start
		public static readonly char TT_COMMENT_START = '\x0008';
		//comment end
		public static readonly char TT_COMMENT_END = '\x0009';
		//cdata start
		public static readonly char TT_CDATA_START = '\x000a';
		//cdata end
		public static readonly char TT_CDATA_END = '\x000b';
		//Processing instruction start
		public static readonly char TT_PI_START = '\x000c';
		//Processing instruction end
		public static readonly char TT_PI_END = '\x000d';
		//entity start
		public static readonly char TT_ENTITY_START = '\x000e';
		//entity end
		public static readonly char TT_ENTITY_END = '\x000f';
		//docuemnt type define start
		public static readonly char TT_DOCTYPE_START = '\x0010';
		//docuemnt type define end
		public static readonly char TT_DOCTYPE_END = '\x0011';
		//Buffer size
		public static readonly int VALUE_LENGTH_WARNNING_SIZE = 256;
		/// <summary>
		/// Starting capacity for the three builders below; a StringBuilder grows past it, so this
		/// does not cap token length.
		/// </summary>
		public static readonly int MAX_BUFFER_SIZE = 256;
		//scan status
		private const int SCAN_BODY = 1;
		private const int SCAN_COMMENT = 2;
		private const int SCAN_CDATA = 3;
		private const int SCAN_DOCTYPE = 4;
		private const int SCAN_ENTITYDECL = 5;
		private const int SCAN_HEAD = 6;
		private const int SCAN_SCRIPT = 7;
		//special tag heads
		private const int COMMENT_TAG_LENGTH = 3;
		/// <summary>
		/// Shared by the "![cdata[" and "!doctype" heads, which are both eight characters long, so
		/// scanTag tests both of them at this length.
		/// </summary>
		private const int CDATA_TAG_LENGTH = 8;
		private const int ENTITYDECL_TAG_LENGTH = 7;
		private const string COMMENT_HEAD_TAG = "!--";
		private const string CDATA_HEAD_TAG = "![cdata[";
		private const string DOCTYPE_HEAD_TAG = "!doctype";
		private const string ENTITYDECL_HEAD_TAG = "!entity";
		/// <summary>
		/// Set once a section body has been returned as TT_DATA, so the next call in that state
		/// emits the end token, clears the flag and goes back to body scanning.
		/// </summary>
		private bool mGotTail = false;
		/// <summary>
		/// One-character pushback slot where (char)0 means empty; a second pushBack before a read
		/// replaces the first.
		/// </summary>
		private char mInputChar = (char)0;
		private int mScanStatus = SCAN_BODY;
		private char[] mHTML = null;
		/// <summary>
		/// Index of the next unread character in mHTML.
		/// </summary>
		private int mCur = 0;
		/// <summary>
		/// Holds the text of the current word, attribute value or section body; the scan routines
		/// clear it before filling it.
		/// </summary>
		private StringBuilder mValue = new StringBuilder(MAX_BUFFER_SIZE);
		private StringBuilder mTagName = new StringBuilder(MAX_BUFFER_SIZE);
		private StringBuilder mAttrName = new StringBuilder(MAX_BUFFER_SIZE);


		/// <summary>
		/// A null string leaves mHTML null, and getCharFromSource then reads mHTML.Length, so
		/// scanning needs a non-null source.
		/// </summary>
		public HTMLScanner(string szHTML) {
			if (szHTML != null) {
				mHTML = szHTML.ToCharArray();
			}
		}


		/// <summary>
		/// Returns the pushed-back character first, then the next source character, and (char)0 at
		/// the end; a NUL inside the text therefore reads as end of input.
		/// </summary>
		public char getCharFromSource() {
			if (mInputChar != 0) {
				char c = mInputChar;
				mInputChar = (char)0;
				return c;
			}

			if (mCur < mHTML.Length) {
				return mHTML[mCur++];
			}
			return (char)0;
		}

		public void pushBack(char c) {
			mInputChar = c;
		}

		public void appendValue(char c) {
			mValue.Append(c);
		}

		/// <summary>
		/// Lower-cases ASCII A to Z only, which is why the tag comparisons below use lower-case
		/// literals such as "![cdata[" and "script".
		/// </summary>
		public void appendTagName(char c) {
			if (c >= 'A' && c <= 'Z')
				c = (char)(c - 'A' + 'a');
			mTagName.Append(c);
		}

		public void appendAttName(char c) {
			if (c >= 'A' && c <= 'Z')
				c = (char)(c - 'A' + 'a');
			mAttrName.Append(c);
		}

		public string getValue() {
			return mValue.ToString();
		}

		public string getTagName() {
			return mTagName.ToString();
		}

		public string getAttName() {
			return mAttrName.ToString();
		}



		/// <summary>
		/// Compares only the first min(length) characters, so it also reports a match when one
		/// string is a prefix of the other; scanTag calls it at exact lengths, so its special-head
		/// checks compare whole names.
		/// </summary>
		private bool stringEqual(StringBuilder sb,string  s){
			if (sb == null || s == null)
				return false;
			int iMin=Math.Min(sb.Length,s.Length);
			string ss=sb.ToString();
			char[] sChars=ss.ToCharArray();
			char[] asChars=s.ToCharArray();
			for (int i=0;i<iMin;i++){
				if (sChars[i] != asChars[i])
					return false;
			}
			return true;
		}


		/// <summary>
		/// Uses the same prefix comparison over a char buffer; scanEntity passes a 64-slot buffer,
		/// so the literal's length is the bound and callers check the entity length first.
		/// </summary>
		private bool stringEqual(char[] buf, string s) {
			if (buf == null || s == null)
				return false;
			int iMin = Math.Min(buf.Length, s.Length);
			char[] chars = buf;
			char[] asChars = s.ToCharArray();
			for (int i = 0; i < iMin; i++) {
				if (chars[i] != asChars[i])
					return false;
			}
			return true;
		}

		//whether c is a \n , \r \t space
		private bool isWhiteSpace(char c) {
			// Code 12, form feed, also counts as whitespace.
			if (c == ' ' ||
				c == '\t' ||
				c == '\n' ||
				c == '\r' ||
				c == 12) {
				return true;
			}
			return false;

		}

		//skip \n\r \t space, until a none space char appear
		private char skipWhiteSpace() {
			// Consumes characters and returns the first non-whitespace one, or (char)0 at end of
			// input; callers push it back when it belongs to the next token.
			char c;
			for (c = getCharFromSource(); c != 0; c = getCharFromSource()) {
				if (!isWhiteSpace(c))
					return c;
			}
			return (char)0;

		}

		//hanble html white space, 空白符号 
		private char handleWhitespace(char c) {
			// Space and form feed add one space, tab adds six and CR adds nothing, and all of them
			// give TT_SPACE. A newline instead becomes a synthetic start tag named "br", which
			// parserHTML2Plain turns into a line break.
			switch (c) {
				case ' ':
					appendValue(' ');
					break;
				case '\t':
					for (int i = 0; i < 6; i++) {
						appendValue(' ');
					}
					break;
				case '\n':
					mTagName.Length = 0;
					appendTagName('b');
					appendTagName('r');
					return TT_TAG_START;
				case '\f':
					appendValue(' ');
					break;
			}
			return TT_SPACE;
		}

		//Switch scan method
		public char scan(bool bInPreTag) {
			// An unknown status returns (char)0, which is the same value as TT_ERROR. bInPreTag
			// only changes how scanBody treats whitespace.
			int iScanStatus = mScanStatus;
			switch (iScanStatus) {
				case SCAN_BODY:
					return scanBody(bInPreTag);
				case SCAN_COMMENT:
					return scanComment(bInPreTag);
				case SCAN_CDATA:
					return scanCdata(bInPreTag);
				case SCAN_DOCTYPE:
					return scanDocType(bInPreTag);
				case SCAN_ENTITYDECL:
					return scanEntityDecl(bInPreTag);
				case SCAN_HEAD:
					return scanHead(bInPreTag);
				case SCAN_SCRIPT:
					return scanScript(bInPreTag);
			}
			return (char)0;
		}

		/// <summary>
		/// Runs after scanTag with the character that ended the tag name pushed back. Each call
		/// yields one attribute, with its lower-cased name in mAttrName and its value in mValue. A
		/// '&gt;' hands control to scanBody in the same call, and "/&gt;" yields TT_TAG_END while
		/// mTagName still holds the opening tag's name.
		/// </summary>
		private char scanHead(bool bInPreTag) {
			//first, skip space
			char c = skipWhiteSpace();

			//if value of c is ">",or"<",then switch to scan body mode 
			if (c == '>') {
				mScanStatus = SCAN_BODY;
				// The '>' is consumed here and the first body token is returned directly, so no
				// token is produced for the tag's closing bracket.
				return scanBody(bInPreTag);
			} else if (c == '<') {
				// A '<' inside a tag abandons it: status goes back to body and the '<' is pushed
				// back, so the next scan starts a new tag.
				mScanStatus = SCAN_BODY;
				pushBack(c);
				return TT_ERROR;
			} 
			if (c == '/') {
				char c1 = getCharFromSource();
				if (c1 == '>') {
					mScanStatus = SCAN_BODY;
					return TT_TAG_END;
				} else {
					pushBack(c1);
					return TT_ERROR;
				}
			}

			//Now, we parse attribute name
			mAttrName.Length = 0;
			mValue.Length = 0;
			//when match "=", parse is finish
			while (c != '=') {
				//EOF
				if (c == 0)
					return TT_EOF;
				// A '>' right after a name gives a valueless attribute with an empty mValue; the
				// '>' is pushed back so the next call closes the tag.
				if (c == '>') {
					pushBack(c);
					return TT_ATTR;
				}
				//if meet whitespace, then string "=" should folow
				if (isWhiteSpace(c)) {
					// Allows whitespace before '=', as in a = "b"; otherwise the name stands alone
					// and the character just read is kept for the next call.
					c = skipWhiteSpace();
					if (c == '=')
						break;	
					pushBack(c);
					return TT_ATTR;
				}
				if (c == '<') {
					mScanStatus = SCAN_BODY;
					pushBack(c);
					return TT_ERROR;
				}
				appendAttName(c);
				c = getCharFromSource();
			}

			//now begin parse attribute value
			c = skipWhiteSpace();

			//after skip whitespace, check whether it is a double quote
			if (c == '\"') {//"
				while ((c = getCharFromSource()) != 0) {
					if (c == '\"')//"
						return TT_ATTR;
					if (c == '&') {
						// scanEntity returns ';' after it has already appended an unknown entity
						// to mValue, so the loop skips the append; a known entity comes back as
						// one decoded character.
						c = scanEntity(bInPreTag);
						if (c == ';')
							continue;
					}
					appendValue(c);
				}
			}
			//scan single quota attribute value
			else if (c == '\'') {
				while ((c = getCharFromSource()) != 0) {
					if (c == '\'') {
						return TT_ATTR;
					}
					if (c == '&') {
						c = scanEntity(bInPreTag);
						if (c == ';')
							continue;
					}
					appendValue(c);
				}
			} else {
				// An unquoted value ends at whitespace, which is consumed, or at '>', which is
				// pushed back.
				while (true) {
					if (isWhiteSpace(c)) {
						return TT_ATTR;
					}
					if (c == '>') {
						pushBack(c);
						return TT_ATTR;
					}
					appendValue(c);
					c = getCharFromSource();
					if (c == (char)0)
						break;
				}
			}
			// Reached when input ends inside a quoted or unquoted value.
			return TT_ERROR;

		}


		/**
		 * first char of input "<" is skiped , this routine begin with tag name
		 */
		public char scanTag(bool bInPreTag) {
			// Example: for "<Div class=x>" the name becomes "div", the space stops the loop,
			// skipWhiteSpace returns 'c', which is pushed back for scanHead, and TT_TAG_START is
			// returned.
			mTagName.Length = 0;
			char c = getCharFromSource();
			bool endFlag = (c == '/');
			if (endFlag)
				c = getCharFromSource();

			for (; c != 0; c = getCharFromSource()) {
				if (isWhiteSpace(c)) {
					c = skipWhiteSpace();
					break;
				}
				if (c == '/' ||
					c == '>') {
					break;
				}
				if (c == '<') {
					mScanStatus = SCAN_BODY;
					pushBack(c);
					return TT_ERROR;
				}
				appendTagName(c);

				// The name is checked after every character, so "<!--" is recognised even without
				// whitespace after it, and the comment body starts right after the third
				// character.
				switch (mTagName.Length) {

					case COMMENT_TAG_LENGTH:
						if (stringEqual(mTagName, COMMENT_HEAD_TAG)) {
                            mScanStatus = SCAN_COMMENT;
							return TT_COMMENT_START;
						}
						break;
					case CDATA_TAG_LENGTH:
						if (stringEqual(mTagName, CDATA_HEAD_TAG)) {
							mScanStatus = SCAN_CDATA;
							return TT_CDATA_START;
						}
						if (stringEqual(mTagName, DOCTYPE_HEAD_TAG)) {
							mScanStatus = SCAN_DOCTYPE;
							return TT_DOCTYPE_START;
						}

						break;
					case ENTITYDECL_TAG_LENGTH:
						if (stringEqual(mTagName, ENTITYDECL_HEAD_TAG)) {
							mScanStatus = SCAN_ENTITYDECL;
							return TT_ENTITY_START;
						}
						break;
				}        
			}
			if (c == 0)
				return TT_ERROR;

			// End tags never enter head scanning: "</p>" gives TT_TAG_END, but "</p x>" gives
			// TT_ERROR because the first character after the name and any whitespace must be '>'.
			if (endFlag) {
				if (c == '>')
					return TT_TAG_END;
				return TT_ERROR;
			}
			//attribute scan flag
			pushBack(c);
			mScanStatus = SCAN_HEAD;
			// A script tag bypasses head scanning; scanScript consumes the tag's attributes and
			// body without returning them as tokens.
			if (stringEqual(mTagName, "script")) {
                mScanStatus = SCAN_SCRIPT;
				return TT_TAG_START;
			}


			return TT_TAG_START;
		}
		/**
		 * when meet "<script>" will call this method
		 */
		private char scanScript(bool bInPreTag) {
			// Each '<' starts collecting characters up to the next '>' or '<' into mTagName,
			// lower-cased and with whitespace dropped. When that text matches "/script" under
			// stringEqual's prefix rule, body scanning resumes; any other collected text is
			// discarded.
			char c = (char)0;
			mTagName.Length = 0;
			for (c = getCharFromSource(); c != 0;
				 c = getCharFromSource()) {
				if (c == '<') {
					//scan for/script
					while (true) {
						c = getCharFromSource();
						if (c == 0)
							return TT_EOF;
						if (c == '<') {
							pushBack(c);
							break;
						}
						if (isWhiteSpace(c))
							continue;
						if (c == '>')
							break;
						appendTagName(c);
					}
                    //Check whether reach "</script>"
					if (stringEqual(mTagName, "/script")) {
                        mScanStatus = SCAN_BODY;
						return TT_ERROR;
					}
					mTagName.Length = 0;
				}
			}
			return TT_EOF;
		}

        //Scan description or comment
		private char scanComment(bool bInPreTag) {
			// After every append, checks whether the last three characters are "-->", then trims
			// two characters from mValue. End of input inside a comment gives TT_EOF and leaves
			// the status unchanged.
			if (mGotTail) {
                mScanStatus = SCAN_BODY;
				mGotTail = false;
				return TT_COMMENT_END;
			}
			mValue.Length = 0;
			for (; ; ) {
				char c = getCharFromSource();
				if (c == 0)
					return TT_EOF;
				appendValue(c);
				if (mValue.Length <= 2)
					continue;
				string s = mValue.ToString();
				char[] chars = s.ToCharArray();
				char one = chars[mValue.Length - 1];
				char two = chars[mValue.Length - 2];
				char three = chars[mValue.Length - 3];
				if (one != '>' || two != '-' || three != '-')
					continue;
				break;
			}
			mGotTail = true;
			//"-->" must not appear in plain text
			mValue.Length = mValue.Length - 2;
			return TT_DATA;
		}

		//Scan cdata
		private char scanCdata(bool bInPreTag) {
			// Follows the same two-call pattern as scanComment, with "]]>" as the terminator.
			if (mGotTail) {
                mScanStatus = SCAN_BODY;
				mGotTail = false;
				return TT_CDATA_END;
			}
			mValue.Length = 0;
			for (; ; ) {
				char c = getCharFromSource();
				if (c == 0)
					return TT_EOF;
				appendValue(c);
				if (mValue.Length <= 2)
					continue;

				string s = mValue.ToString();
				char[] chars = s.ToCharArray();
				char one = chars[mValue.Length - 1];
				char two = chars[mValue.Length - 2];
				char three = chars[mValue.Length - 3];
				if (one != '>' || two != ']' || three != ']')
					continue;
				break;
			}
			mGotTail = true;
            //"]]>" must not appear in plain text
			mValue.Length = mValue.Length - 2;
			return TT_DATA;
		}

		//Scan some special instruction
		private char scanPi(bool bInPreTag) {
			// Uses the two-character terminator "?>" and trims one character from mValue before
			// returning TT_DATA.
			if (mGotTail) {
                mScanStatus = SCAN_BODY;
				mGotTail = false;
				return TT_PI_END;
			}
			mValue.Length = 0;
			for (; ; ) {
				char c = getCharFromSource();
				if (c == 0) {
					return TT_EOF;
				}
				appendValue(c);
				if (mValue.Length <= 1)
					continue;

				string theString = mValue.ToString();
				char[] chars = theString.ToCharArray();
				char one = chars[mValue.Length - 1];
				char two = chars[mValue.Length - 2];
				if (one != '>' || two != '?') {
					continue;
				}
				break;
			}

			mGotTail = true;
            //"?>" must not appear in plain text
			mValue.Length = mValue.Length - 1;
			return TT_DATA;
		}

		/// <summary>
		/// Counts double quotes so that a '&gt;' inside a quoted string does not end the
		/// declaration, and the closing '&gt;' stays in mValue. Example: for &lt;!ENTITY a
		/// "x&gt;y"&gt; the first '&gt;' comes at count 1 and is skipped, and the last one comes at
		/// count 2 and ends the scan.
		/// </summary>
		private char scanEntityDecl(bool bInPreTag) {
			if (mGotTail) {
				mScanStatus = SCAN_BODY;
				mGotTail = false;
				return TT_ENTITY_END;
			}
			int count = 0;
			mValue.Length = 0;
			for (; ; ) {
				char c = getCharFromSource();
				if (c == 0)
					return TT_EOF;
				appendValue(c);
				if (c == '\"') {
					count++;
					continue;
				} else if (c == '>') {
					if ((count & 1) == 0) {
						break;
					}
				}
			}

			mGotTail = true;
			return TT_DATA;
		}

		/// <summary>
		/// Reads through the first '&gt;', which is kept in mValue; quotes are not tracked here.
		/// </summary>
		private char scanDocType(bool bInPreTag) {
			if (mGotTail) {
				mScanStatus = SCAN_BODY;
				mGotTail = false;
				return TT_DOCTYPE_END;
			}

			mValue.Length = 0;
			do {
				char c = getCharFromSource();
				if (c == (char)0)
					return TT_EOF;
				appendValue(c);
			} while (mValue.Length > 0 && mValue.ToString().ToCharArray()[mValue.Length - 1] != '>');


			mGotTail = true;
			return TT_DATA;
		}

		/// <summary>
		/// Also accepts '#', so a numeric reference such as "&amp;#65;" is collected, but it is not
		/// one of the names decoded below and comes back as text.
		/// </summary>
		private bool isAlnum(char t) {
			if (t >= '0' && t <= '9')
				return true;
			if (t >= 'A' && t <= 'Z')
				return true;
			if (t >= 'a' && t <= 'z')
				return true;
			if (t == '#')
				return true;
			return false;
		}

		//Processing entity, the char after '&'
		private char scanEntity(bool bInPreTag) {
			// Collects up to 31 characters after '&'. Known names ending in ';' return their
			// character, so "&lt;" gives '<'. An unknown name such as "&foo;" is copied into
			// mValue as "&foo", and ';' is returned for the caller to append. A name cut off by
			// another character, as in "&ab ", pushes that character back, appends "&a" and
			// returns 'b'. A lone '&' returns '&'.
			char[] chars = new char[64];
			int pc = 0;
			for (; pc < 31; pc++) {
				char c = getCharFromSource();
				if (c == 0)
					return TT_EOF;
				if (!isAlnum(c)) {
					if (c == ';')
						break;
					pushBack(c);
					if (pc == 0)
						return '&';
					appendValue('&');
					for (int i = 0; i < pc - 1; i++)
						appendValue(chars[i]);
					return chars[pc - 1];
				}
				chars[pc] = c;
			}
			chars[pc] = '\0';
			// Each branch first matches the name's length, so stringEqual's prefix comparison
			// checks the whole name.
			if (pc == 2) {
				if (stringEqual(chars, "gt")) {
					return '>';
				} else if (stringEqual(chars, "lt")) {
					return '<';
				}
			} else if (pc == 3) {
				if (stringEqual(chars, "amp")) {
					return '&';
				}
			} else if (pc == 4) {
				if (stringEqual(chars, "nbsp")) {
					return ' ';
				} else if (stringEqual(chars, "emsp")) {
					return ' ';
				} else if (stringEqual(chars, "apos")) {
					return '\'';
				} else if (stringEqual(chars, "quot")) {
					return '\"';
				}
			} else if (pc == 6) {
				if (stringEqual(chars, "middot")) {
					return '·';
				}
			}
			appendValue('&');
			for (int i = 0; i < pc; i++)
				appendValue(chars[i]);
			return ';';
		}

		//Plain text scan , don't touch any tags
		public char scanPlainText() {
			// Ignores markup: a word is a run of non-whitespace, and each whitespace character
			// goes through handleWhitespace.
			char c = getCharFromSource();
			mValue.Length = 0;
			if (c == (char)0)
				return TT_EOF;
			if (isWhiteSpace(c))
				return handleWhitespace(c);
			do {
				appendValue(c);
				c = getCharFromSource();
				if (c == (char)0) {
					if (mValue.Length > 0)
						return TT_WORD;
					else return TT_EOF;
				}
			} while (!isWhiteSpace(c));
			pushBack(c);
			return TT_WORD;
		}

		/// <summary>
		/// A word ends before whitespace, '&lt;' or '&amp;', which is pushed back, or after 256
		/// characters, in which case the rest comes as the next word. A ';' from scanEntity means
		/// the entity text is already in mValue.
		/// </summary>
		public char scanBody(bool bInPreTag) {
			char c = getCharFromSource();
			mValue.Length = 0;
			if (c == (char)0) {
				return TT_EOF;
			}
			if (c == '<')
				return scanTag(bInPreTag);
			if (c == '&') {
				c = scanEntity(bInPreTag);
			}
			if (c == ';') {
				appendValue(c);
				return TT_WORD;
			}
			// Outside pre, and for CR or form feed inside it, a whitespace character is returned
			// by itself as a TT_WORD holding that character.
			if (isWhiteSpace(c)) {
				if (bInPreTag &&
					(c == '\n' ||
					 c == '\t' ||
					 c == ' ')) {
					return handleWhitespace(c);
				}
				appendValue(c);
				return TT_WORD;
			}
			do {
				appendValue(c);
				if (mValue.Length >= VALUE_LENGTH_WARNNING_SIZE)
					return TT_WORD;
				c = getCharFromSource();
				if (c == (char)0) {
					pushBack(c);
					break;
				}
				if (c == '<') {
					pushBack(c);
					break;
				}
				if (c == '&') {
					pushBack(c);
					break;
				}

			} while (!isWhiteSpace(c));
			pushBack(c);

			return TT_WORD;
		}


	}
}
