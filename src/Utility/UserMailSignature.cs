/*
 * Looks up the mail account for an urs value through AccountDao and returns its signature when the
 * account is set to attach one.
 */
using System;
using System.Windows;
using Wellevio.Dao;
using Mag.ClassLibrary;
namespace Wellevio
{
    public class UserMailSignature
    {
        /// <summary>
        /// 根据用户账号获取用户邮件账户的签名
        /// </summary>
        public static string GetSignatureByUrs(string urs)
        {
            string signature = null;
            // A null, empty or whitespace-only urs returns null without touching the account
            // store.
            if (null == urs || urs.Trim().Length <= 0)
            {
                return signature;
            }

            AccountDao acDao = new AccountDao();
            if (null == acDao)
            {
                return signature;
            }
            MailService.MailAccount mAccount = acDao.GetAccountByUrs(urs);
            if (null != mAccount)
            {
                // A stored signature is returned only when bAttachSign is set. A missing account
                // and a cleared flag both give null.
                if (mAccount.bAttachSign)
                {
                    signature = mAccount.Signature;
                }
            }
            return signature;
        }


        /// <summary>
        /// for test
        /// </summary>
        public static void TestUserSignature(string urs)
        {
            // The result is discarded; this call only exercises the lookup.
            string sign = GetSignatureByUrs(urs);
        }
    }
}
