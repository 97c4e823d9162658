using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Wellevio
{
    /// <summary>
    /// 一个应用程序页面，包含由应用程序级保存实例的
    /// 以及对象上设置的应用程序适当的状态。
    /// </summary>
    public class TombstonePage : PhoneApplicationPage
    {
        /// <summary>
        /// 在我们走至墓碑信号时保存(以IsolatedStorageSettings/PhoneApplicationPage.State等级保存)
        /// </summary>
        public virtual void SaveState()
        {
        }

        /// <summary>
        /// 在控制权回返至微软Phone时被调用(在Application_Load之后)(一般从IsolatedStorageSettings/PhoneApplicationPage.State等级读取)
        /// </summary>
        public virtual void ResumeState()
        {
        }
    }
}
