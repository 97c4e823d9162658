/*
 * Maps MailBox values to the folder names used for them, and folder names back to MailBox values.
 */
using Wellevio.Dao;
namespace Wellevio
{
    public class MailBoxConverter
    {
        /// <summary>
        /// UnRead and MailList both map to "MailList". Any value without a case, such as Unknown,
        /// gives an empty string.
        /// </summary>
        public static string ConvertTypeToName(MailBox mb)
        {
            string folderName = string.Empty;

            switch(mb)
            {
                case MailBox.UnRead:
                    folderName = "MailList";	//未读
                    break;

                case MailBox.MailList:
                    folderName = "MailList";
                    break;

                case MailBox.Draft:
                    folderName = "Draft";	//草稿
                    break;

                case MailBox.Sended:
                    folderName = "Sended";	//已发
                    break;

                case MailBox.Deleted:
                    folderName = "Deleted";	//废件箱
                    break;
            }

            return folderName;
        }



        /// <summary>
        /// "UnRead" maps to MailList rather than UnRead, so converting UnRead to a name and back
        /// yields MailList. Null or unrecognised names give Unknown.
        /// </summary>
        public static MailBox ConvertNameToType(string name)
        {
            MailBox mb = MailBox.Unknown;

            switch (name)
            {
                case "UnRead":
                    mb = MailBox.MailList;	//未读
                    break;

                case "MailList":
                    mb = MailBox.MailList;
                    break;

                case "Draft":
                    mb = MailBox.Draft;	//草稿
                    break;

                case "Sended":
                    mb = MailBox.Sended;	//已发
                    break;

                case "Deleted":
                    mb = MailBox.Deleted;	//废件箱
                    break;
		}

            return mb;

	    }
    }
}
