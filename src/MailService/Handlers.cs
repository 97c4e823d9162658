/*
 * Declares the event delegate types the mail service uses for account operations and for the SOHP
 * open, write, read, close and cancel steps. Every one takes a sender object and an
 * EventHandlersArgs, so a single method with that signature can be subscribed to any of these
 * events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Wellevio.MailService 

  {
      using System.Security.Cryptography;
      using System.Net.NetworkInformation;
      using System.Windows;

      public delegate void WellevioAuthLoginHandler(object sender, EventHandlersArgs e);                      //登陆    
      public delegate void WellevioGetVerifyCodeHandler(object sender, EventHandlersArgs e);                 //获取验证码
      
      public delegate void WellevioRegBindHandler(object sender, EventHandlersArgs e);                       //注册与绑定
      public delegate void WellevioCancelHandler(object sender, EventHandlersArgs e);                        //解除绑定
      public delegate void WellevioAccountMgrHandler(object sender, EventHandlersArgs e);                    //帐户管理

      /// <summary>
      /// The SOHP delegates name their first parameter send rather than sender, which matters only
      /// to callers who invoke them with named arguments.
      /// </summary>
      public delegate void SOHPOpenHandler(object send, EventHandlersArgs e);
      public delegate void SOHPWriteHandler(object send, EventHandlersArgs e);
      public delegate void SOHPReadHandler(object send, EventHandlersArgs e);
      public delegate void SOHPCloseHandler(object send, EventHandlersArgs e);
      public delegate void SOHPCancelHandler(object send, EventHandlersArgs e);
  }
