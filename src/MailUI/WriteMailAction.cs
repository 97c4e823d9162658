/*
 * Lists the ways a mail-writing action can start, visible only inside this assembly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Wellevio.MailService;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.Phone.Tasks;

namespace Wellevio.MailUI
{
    internal enum WriteMailAction
    {
        /// <summary>
        /// Report is first, so it has the value 0 and is the default of an unset WriteMailAction
        /// field.
        /// </summary>
        Report,
        NEW,
        GoonWithDraft,
        Replay,
        ReplayAll,
        Transmit,
        TransmitWithOld
    }

}
