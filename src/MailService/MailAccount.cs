/*
 * Holds one mail account's login, POP3 server and signature settings. ToString builds a one-line
 * summary of every field except Password, which it prints as "***".
 */
namespace Wellevio.MailService
{
	public class MailAccount{
		public string Urs { set; get; }
		public string Password { set; get; }
		public string Alias { set; get; }
		public string UserName { set; get; }
		public string Pop3Server { set; get; }
		public string Pop3Port { set; get; }

		public string Signature { set; get; }
		public bool bAttachSign { set; get; }
		public override string ToString()
		{
			string szRet;

			szRet  =string.Format("Urs={0},",Urs);
			szRet +="Password=***,";
			szRet +=string.Format("Alias={0},",Alias);
			szRet +=string.Format("UserName={0},",UserName);
			szRet +=string.Format("Pop3Server={0},",Pop3Server);
			szRet +=string.Format("Pop3Port={0}.",Pop3Port);
			szRet +=string.Format("Signature={0}.",Signature);
			szRet +=string.Format("bAttachSign={0}.",bAttachSign);
			return szRet;
		}
		/// <summary>
		/// New accounts start enabled, not main, and without the signature attached.
		/// </summary>
		public MailAccount()
		{
			bAttachSign = false;
			bMain = false;
			bEnable = true;
		}
		public bool bMain { set; get; }
		public bool bEnable { set; get; }
	}
}
