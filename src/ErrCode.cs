/*
 * Maps numeric result codes from the client, the registration service, the mail server and the
 * platform to Chinese user-facing messages, and starts a fresh login for the session-loss codes.
 * IsNeedRelogin picks out three codes, and both lookup methods call it first, so merely asking for
 * a message can start AuthLoginService.ReLogin. GetErrMsgFromCode2 returns an empty string for
 * zero and a generic unknown-error text for any unmapped code. GetErrMsgFromCode returns null for
 * unmapped codes. ShowCommonErrMessage relies on that null to substitute a caller-supplied
 * fallback, and shows the result in a WPF message box.
 */
using Wellevio.MailService;

namespace Wellevio
{
    /// <summary>
    /// All members are static methods or const values, so callers never need an instance and there
    /// is no shared mutable state between calls.
    /// </summary>
    public class ErrCode
    {
        /// <summary>
        /// Returns true only for 50331648, 602 and 604, and false for every other value, including
        /// 0 and negatives. Adding a code here makes both lookup methods and ShowCommonErrMessage
        /// start ReLogin for it too.
        /// </summary>
        public static bool IsNeedRelogin(int code)
        {
            if (code == ERR_NMMP_CODE_50331648)//服务器连接出错，重新登录
            {
                return true;
            }
            if (code == ERR_NMMP_CODE_602)//非法会话，重新登录重试下
            {
                return true;
            }
            if (code == ERR_NMMP_CODE_604)//会话验证失败。
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 需要重新登录的错误码先重新登录，返回错误码对应的提示
        /// </summary>
        public static string GetErrMsgFromCode2(int code)
        {
            // Zero (ERR_NONE) returns before the relogin check and the switch, so a success code
            // never produces text and never starts a login. GetErrMsgFromCode has no such guard
            // and returns null for zero.
            if (code == 0)
            {
                return string.Empty;
            }
            // The relogin is a side effect of asking for a message and runs before the lookup, so
            // each call with 602, 604 or 50331648 calls ReLogin again, even for the same failure.
            if (IsNeedRelogin(code))
            {
                AuthLoginService.ReLogin(null);
            }
            // Starts empty, but every path through the switch assigns it, because the default case
            // supplies the unknown-error text; this method therefore never returns null.
            string result = string.Empty;
            //客户端错误定义
            switch (code)
            {
                // Client transport codes 1 to 6. Case labels must be distinct constants, so a new
                // constant whose value collides with any existing case in this switch fails to
                // compile.
                case ERR_PARSEIP:
                    result = "解析服务器IP地址出错";
                    break;
                case ERR_GETSERVERIP:
                    result = "获取服务器地址出错，请检查网络设置";
                    break;
                case ERR_POST_HTTPREQ:
                    result = "发送http请求时异常，请检查网络设置";
                    break;
                case ERR_GET_RESPONSE:
                    result = "得到http响应时异常，请检查网络设置";
                    break;
                case ERR_PARSE_XML:
                    result = "解析XML异常";
                    break;
                // ERR_RESPONSE_INVALID (6) has a case only in this method; GetErrMsgFromCode
                // returns null for it.
                case ERR_RESPONSE_INVALID:
                    result = "服务器出错";
                    break;
                // Registration transport codes 7003 to 7005 reuse the client wording here, without
                // the network-settings hint that GetErrMsgFromCode adds for them.
                case ERR_REG_CODE_003:
                    result = "发送http请求时异常";
                    break;
                case ERR_REG_CODE_004:
                    result = "得到http响应时异常";
                    break;
                case ERR_REG_CODE_005:
                    result = "解析XML异常";
                    break;
                case ERR_REG_CODE_301:
                    result = "发送注册码失败";
                    break;

                #region nmmpcode
                // Mail-server codes keep the full wording of their constant comments, including
                // the URS or Coremail prefix and the trailing full stop, so the same code can read
                // differently from GetErrMsgFromCode.
                case ERR_NMMP_CODE_10:
                    result = "帐户格式错误。";
                    break;
                case ERR_NMMP_CODE_201:
                    result = "URS验证成功,未进行Coremail登录操作。";
                    break;
                // 211 and 321 have cases only in this method; GetErrMsgFromCode returns null for
                // both.
                case ERR_NMMP_CODE_211:
                    result = "Coremail登录成功，处理返回信息时异常。";
                    break;
                case ERR_NMMP_CODE_321:
                    result = "加密串解密超时。";
                    break;
                case ERR_NMMP_CODE_400:
                    result = "URS验证参数缺失。";
                    break;
                case ERR_NMMP_CODE_401:
                    result = "URS验证参数格式错误。";
                    break;
                case ERR_NMMP_CODE_402:
                    result = "URS验证，用户不存在。";
                    break;
                case ERR_NMMP_CODE_403:
                    result = "URS验证，密码错误。";
                    break;
                case ERR_NMMP_CODE_404:
                    result = "URS验证，连接URS验证服务器失败。";
                    break;
                case ERR_NMMP_CODE_405:
                    result = "URS验证，密码错误，达到错误次数限制。";
                    break;
                case ERR_NMMP_CODE_409:
                    result = "URS验证，其他错误。";
                    break;

                case ERR_NMMP_CODE_410:
                    result = "Coremail登录，参数缺失。";
                    break;
                case ERR_NMMP_CODE_412:
                    result = "Coremail登录，用户不存在，或未激活邮箱。";
                    break;
                case ERR_NMMP_CODE_413:
                    result = "Coremail登录，session超时。";
                    break;
                case ERR_NMMP_CODE_414:
                    result = "Coremail登录，连接登录服务器失败。";
                    break;
                case ERR_NMMP_CODE_415:
                    result = "Coremail登录，用户已被禁用。";
                    break;
                case ERR_NMMP_CODE_416:
                    result = "Coremail登录，用户已被冻结。";
                    break;
                case ERR_NMMP_CODE_417:
                    result = "Coremail登录，用户状态错误。";
                    break;
                // 419 has a case only here; through ShowCommonErrMessage it falls back to the
                // caller's default text.
                case ERR_NMMP_CODE_419:
                    result = "Coremail登录，其他错误。";
                    break;

                case ERR_NMMP_CODE_500:
                    result = "尚未支持的域名。";
                    break;
                case ERR_NMMP_CODE_503:
                    result = "邮件后端服务器异常。";
                    break;

                case ERR_NMMP_CODE_510:
                    result = "服务器后端网络异常。";
                    break;
                case ERR_NMMP_CODE_600:
                    result = "非法请求。";
                    break;
                case ERR_NMMP_CODE_601:
                    result = "非法参数。";
                    break;
                // By the time code 602 reaches this case, IsNeedRelogin has already made this call
                // start ReLogin; the text is returned regardless of what that login does.
                case ERR_NMMP_CODE_602:
                    result = "非法会话。";
                    break;
                case ERR_NMMP_CODE_603:
                    result = "信件Part不是嵌套信。";
                    break;
                // 604 is the other session code that starts ReLogin above before this text is
                // chosen.
                case ERR_NMMP_CODE_604:
                    result = "会话未通过安全检查。";
                    break;
                case ERR_NMMP_CODE_605:
                    result = "验证密码失败。";
                    break;
                case ERR_NMMP_CODE_606:
                    result = "操作不允许。";
                    break;
                case ERR_NMMP_CODE_620:
                    result = "邮件不存在。";
                    break;
                // 620, 621 and 622 share one text, as do 623 and 624, so the message alone does
                // not tell these codes apart.
                case ERR_NMMP_CODE_621:
                    result = "邮件不存在。";
                    break;
                case ERR_NMMP_CODE_622:
                    result = "邮件不存在。";
                    break;
                case ERR_NMMP_CODE_623:
                    result = "服务器错误。";
                    break;
                case ERR_NMMP_CODE_624:
                    result = "服务器错误。";
                    break;
                case ERR_NMMP_CODE_625:
                    result = "流量超过限制。";
                    break;
                case ERR_NMMP_CODE_650:
                    result = "超过最大文件夹个数限制。";
                    break;
                case ERR_NMMP_CODE_651:
                    result = "找不到指定的父文件夹。";
                    break;
                case ERR_NMMP_CODE_652:
                    result = "文件夹名称重复。";
                    break;
                case ERR_NMMP_CODE_653:
                    result = "非法文件夹名称。";
                    break;
                case ERR_NMMP_CODE_654:
                    result = "保留的文件夹名称。";
                    break;
                case ERR_NMMP_CODE_659:
                    result = "有子文件夹。";
                    break;
                case ERR_NMMP_CODE_660:
                    result = "有信件。";
                    break;
                // 671 appears before 670; the order of cases has no effect because each label is a
                // distinct constant and no case falls through.
                case ERR_NMMP_CODE_671:
                    result = "指定父文件夹是原文件夹或者其子文件夹";
                    break;
                case ERR_NMMP_CODE_670:
                    result = "代收邮箱账户不存在。";
                    break;
                // Codes 1000 to 1006 cover the collected-mailbox account and its fetch operation.
                case ERR_NMMP_CODE_1000:
                    result = "代收邮箱帐户已存在";
                    break;
                case ERR_NMMP_CODE_1001:
                    result = "代收邮箱文件夹不存在";
                    break;
                case ERR_NMMP_CODE_1002:
                    result = "代收邮箱服务器填写有误";
                    break;
                case ERR_NMMP_CODE_1003:
                    result = "代收邮箱服务器连接超时";
                    break;
                case ERR_NMMP_CODE_1004:
                    result = "代收邮箱用户名称填写有误";
                    break;
                case ERR_NMMP_CODE_1005:
                    result = "代收邮箱用户名或密码填写有误";
                    break;
                case ERR_NMMP_CODE_1006:
                    result = "邮件代收操作正在执行";
                    break;
                #endregion
                #region RESPONSE_CODE
                // RES_SUCCESS (8200) yields a no-error sentence here instead of the empty string
                // that zero gets, so a caller that tests for an empty result treats 8200 as a
                // message to show.
                case RES_SUCCESS:
                    result = "没有错误";
                    break;
                case RES_EVERSION:
                    result = "客户端版本/通讯录不对";
                    break;
                case RES_EUIDPASS:
                    result = "密码错误";
                    break;
                case RES_ENONEXIST:
                    result = "目标(对象或用户)不存在";
                    break;
                case RES_EACCESS:
                    result = "由于密保等安全设置，无法更改密码";
                    break;
                case RES_ETIMEOUT:
                    result = "超时";
                    break;
                case RES_EPARAM:
                    result = "参数错误";
                    break;
                case RES_ECONNECTION:
                    result = "网络连接出现问题";
                    break;
                case RES_EFREQUENTLY:
                    result = "操作太过频繁";
                    break;
                case RES_EEXIST:
                    result = "对象已经存在";
                    break;
                case RES_ESIZE_LIMIT:
                    result = "大小超过限制";
                    break;
                case RES_ENOT_SUPPORTED:
                    result = " 不支持";
                    break;
                // RES_EUNKNOWN (8299) has a case only in this method; GetErrMsgFromCode returns
                // null for it.
                case RES_EUNKNOWN:
                    result = "不知道什么错误";
                    break;
                #endregion
                #region REG_CODE
                // Registration codes 7400 to 7508 use the same texts as their constant comments.
                // Most match GetErrMsgFromCode, but 7400 keeps the URS prefix that the other
                // method drops.
                case ERR_REG_CODE_400:
                    result = "URS账号已经存在";
                    break;
                case ERR_REG_CODE_401:
                    result = "URS账号不存在";
                    break;
                case ERR_REG_CODE_402:
                    result = "URS账号已经绑定手机号";
                    break;
                case ERR_REG_CODE_403:
                    result = "密码验证错误";
                    break;
                case ERR_REG_CODE_404:
                    result = "指定手机号码已经绑定URS账号，不能重复绑定";
                    break;
                case ERR_REG_CODE_405:
                    result = "绑定失败";
                    break;
                case ERR_REG_CODE_406:
                    result = "不支持此类型帐号(目前仅支持163.com,126.com,yeah.net，敬请期待)";
                    break;
                case ERR_REG_CODE_410:
                    result = "请求验证码频率过快";
                    break;
                case ERR_REG_CODE_411:
                    result = "请求验证码次数过多";
                    break;
                case ERR_REG_CODE_412:
                    result = "验证码验证失败";
                    break;
                case ERR_REG_CODE_420:
                    result = "创建POP账号失败";
                    break;
                case ERR_REG_CODE_421:
                    result = "POP账号密码错误";
                    break;
                case ERR_REG_CODE_422:
                    result = "验证POP账号超时";
                    break;
                case ERR_REG_CODE_423:
                    result = "POP服务器地址错误";
                    break;
                case ERR_REG_CODE_500:
                    result = "服务器忙请过段时间重试";
                    break;
                case ERR_REG_CODE_501:
                    result = "服务器未收到手机的KT SMS";
                    break;
                case ERR_REG_CODE_502:
                    result = "服务器失败";
                    break;
                case ERR_REG_CODE_508:
                    result = "保留邮箱绑定失败";
                    break;
                #endregion
                #region 平台错误码(ipplatform_res.h)
                // Platform codes have cases only in this method; GetErrMsgFromCode returns null
                // for every one of them.
                case ERR_NMMP_CODE_16777216:
                    result = "强制关闭流";
                    break;
                case ERR_NMMP_CODE_16777316:
                    result = "不支持的协议版本";
                    break;
                case ERR_NMMP_CODE_33554432:
                    result = "服务器特性不支持";
                    break;
                // 50331648 reaches this case after IsNeedRelogin has already started ReLogin, so
                // the user sees the unreachable-network text while a login is attempted.
                case ERR_NMMP_CODE_50331648:
                    result = "网络不可达";
                    break;
                case ERR_NMMP_CODE_67108864:
                    result = "请求失败: 请检查网络设置";
                    break;
                case ERR_NMMP_CODE_67108964:
                    result = "读取目标URI资源失败";
                    break;
                case ERR_NMMP_CODE_83886080:
                    result = "状态异常";
                    break;
                case ERR_NMMP_CODE_100663296:
                    result = "指令格式错误";
                    break;
                case ERR_NMMP_CODE_117440512:
                    result = " 服务器不支持";
                    break;
                case ERR_NMMP_CODE_134217728:
                    result = "权限禁止";
                    break;
                case ERR_NMMP_CODE_150994944:
                    result = "服务器忙碌";
                    break;
                // Any other value, for example ERR_UNKNOWN (7), ERR_IM_CODE (8000), ERR_REG_CODE
                // (7000) or a negative number, gets the generic unknown-error text.
                default:
                    result = "未知错误";
                    break;
                #endregion
            }
            return result;
        }

        /// <summary>
        /// Null-returning variant. It has no zero guard and an empty default, so any code without a
        /// case yields null. That includes 0, 6, 211, 321, 419, 8200, 8299 and all platform codes.
        /// ShowCommonErrMessage depends on that null to show its fallback text.
        /// </summary>
        public static string GetErrMsgFromCode(int code)
        {
            // Null is the no-mapping signal; the empty default case leaves it untouched.
            string result = null;
            //if we meet a 604, 602, 50331648 here, just do login  
            if (IsNeedRelogin(code))
            {
                // This runs even for codes with no case below, so 50331648 starts ReLogin and this
                // method still returns null for it.
                AuthLoginService.ReLogin(null);
            }

            switch (code)
            {
                case ERR_PARSEIP:
                    result = "解析服务器IP地址出错";
                    break;
                case ERR_GETSERVERIP:
                    result = "获取服务器地址出错，请检查网络设置";
                    break;
                // Client transport messages carry a hint to check network settings, which
                // GetErrMsgFromCode2 also adds for codes 2 to 4.
                case ERR_POST_HTTPREQ:
                    result = "发送http请求时异常，请检查网络设置";
                    break;
                case ERR_GET_RESPONSE:
                    result = "得到http响应时异常，请检查网络设置";
                    break;
                case ERR_PARSE_XML:
                    result = "解析XML异常";
                    break;
                case ERR_NMMP_CODE_10:
                    result = "帐户格式错误";
                    break;
                case ERR_NMMP_CODE_201:
                    result = "URS验证成功,未进行Coremail登录操作";
                    break;
                // From here the URS codes drop the verification prefix and the trailing full stop.
                // For example, 402 reads only as user does not exist, while GetErrMsgFromCode2
                // names URS verification.
                case ERR_NMMP_CODE_400:
                    result = "URS验证参数缺失";
                    break;
                case ERR_NMMP_CODE_401:
                    result = "URS验证参数格式错误";
                    break;
                case ERR_NMMP_CODE_402:
                    result = "用户不存在";
                    break;
                case ERR_NMMP_CODE_403:
                    result = "密码错误";
                    break;
                case ERR_NMMP_CODE_404:
                    result = "连接URS验证服务器失败";
                    break;
                case ERR_NMMP_CODE_405:
                    result = "密码错误，达到错误次数限制";
                    break;
                case ERR_NMMP_CODE_409:
                    result = "URS验证，其他错误";
                    break;
                // The Coremail login codes 410 to 417 drop the Coremail prefix; 419 has no case
                // here and yields null.
                case ERR_NMMP_CODE_410:
                    result = "登录参数缺失";
                    break;
                case ERR_NMMP_CODE_412:
                    result = "用户不存在，或未激活邮箱";
                    break;
                case ERR_NMMP_CODE_413:
                    result = "session超时";
                    break;
                case ERR_NMMP_CODE_414:
                    result = "连接登录服务器失败";
                    break;
                case ERR_NMMP_CODE_415:
                    result = "用户已被禁用";
                    break;
                case ERR_NMMP_CODE_416:
                    result = "用户已被冻结";
                    break;
                case ERR_NMMP_CODE_417:
                    result = "用户状态错误";
                    break;
                case ERR_NMMP_CODE_500:
                    result = "尚未支持的域名";
                    break;
                case ERR_NMMP_CODE_503:
                    result = "邮件后端服务器异常";
                    break;
                case ERR_NMMP_CODE_510:
                    result = "服务器后端网络异常";
                    break;
                case ERR_NMMP_CODE_600:
                    result = "非法请求";
                    break;
                case ERR_NMMP_CODE_601:
                    result = "非法参数";
                    break;
                // 602 and 604 below have already triggered ReLogin at the top of this call.
                case ERR_NMMP_CODE_602:
                    result = "非法会话";
                    break;
                case ERR_NMMP_CODE_603:
                    result = "信件Part不是嵌套信";
                    break;
                case ERR_NMMP_CODE_604:
                    result = "会话未通过安全检查";
                    break;
                case ERR_NMMP_CODE_605:
                    result = "验证密码失败";
                    break;
                case ERR_NMMP_CODE_606:
                    result = "操作不允许";
                    break;
                case ERR_NMMP_CODE_620:
                    result = "邮件不存在";
                    break;
                case ERR_NMMP_CODE_621:
                    result = "邮件不存在";
                    break;
                case ERR_NMMP_CODE_622:
                    result = "邮件不存在";
                    break;
                case ERR_NMMP_CODE_623:
                    result = "服务器错误";
                    break;
                case ERR_NMMP_CODE_624:
                    result = "服务器错误";
                    break;
                case ERR_NMMP_CODE_625:
                    result = "流量超过限制";
                    break;
                case ERR_NMMP_CODE_650:
                    result = "超过最大文件夹个数限制";
                    break;
                case ERR_NMMP_CODE_651:
                    result = "找不到指定的父文件夹";
                    break;
                case ERR_NMMP_CODE_652:
                    result = "文件夹名称重复";
                    break;
                case ERR_NMMP_CODE_653:
                    result = "非法文件夹名称";
                    break;
                case ERR_NMMP_CODE_654:
                    result = "保留的文件夹名称";
                    break;
                case ERR_NMMP_CODE_659:
                    result = "有子文件夹";
                    break;
                case ERR_NMMP_CODE_660:
                    result = "有信件";
                    break;
                case ERR_NMMP_CODE_671:
                    result = "指定父文件夹是原文件夹或者其子文件夹";
                    break;
                case ERR_NMMP_CODE_670:
                    result = "代收邮箱账户不存在";
                    break;
                case ERR_NMMP_CODE_1000:
                    result = "代收邮箱帐户已存在";
                    break;
                case ERR_NMMP_CODE_1001:
                    result = "代收邮箱文件夹不存在";
                    break;
                case ERR_NMMP_CODE_1002:
                    result = "代收邮箱服务器填写有误";
                    break;
                case ERR_NMMP_CODE_1003:
                    result = "代收邮箱服务器连接超时";
                    break;
                case ERR_NMMP_CODE_1004:
                    result = "代收邮箱用户名称填写有误";
                    break;
                case ERR_NMMP_CODE_1005:
                    result = "代收邮箱用户名或密码填写有误";
                    break;
                case ERR_NMMP_CODE_1006:
                    result = "邮件代收操作正在执行";
                    break;
                // Unlike GetErrMsgFromCode2, registration transport codes 7003 and 7004 get the
                // network-settings hint here.
                case ERR_REG_CODE_003:
                    result = "发送http请求时异常，请检查网络设置";
                    break;
                case ERR_REG_CODE_004:
                    result = "得到http响应时异常，请检查网络设置";
                    break;
                case ERR_REG_CODE_005:
                    result = "解析XML异常";
                    break;
                case ERR_REG_CODE_301:
                    result = "发送注册码失败";
                    break;
                // 7400 omits the URS prefix that GetErrMsgFromCode2 includes.
                case ERR_REG_CODE_400:
                    result = "账号已经存在";
                    break;
                case ERR_REG_CODE_401:
                    result = "URS账号不存在";
                    break;
                case ERR_REG_CODE_402:
                    result = "URS账号已经绑定手机号";
                    break;
                case ERR_REG_CODE_403:
                    result = "密码验证错误";
                    break;
                case ERR_REG_CODE_404:
                    result = "指定手机号码已经绑定URS账号，不能重复绑定";
                    break;
                case ERR_REG_CODE_405:
                    result = "绑定失败";
                    break;
                case ERR_REG_CODE_406:
                    result = "不支持此类型帐号(目前仅支持163.com,126.com,yeah.net，敬请期待)";
                    break;
                case ERR_REG_CODE_410:
                    result = "请求验证码频率过快";
                    break;
                case ERR_REG_CODE_411:
                    result = "请求验证码次数过多";
                    break;
                case ERR_REG_CODE_412:
                    result = "验证码验证失败";
                    break;
                case ERR_REG_CODE_420:
                    result = "创建POP账号失败";
                    break;
                case ERR_REG_CODE_421:
                    result = "POP账号密码错误";
                    break;
                case ERR_REG_CODE_422:
                    result = "验证POP账号超时";
                    break;
                case ERR_REG_CODE_423:
                    result = "POP服务器地址错误";
                    break;
                case ERR_REG_CODE_500:
                    result = "服务器忙请过段时间重试";
                    break;
                case ERR_REG_CODE_501:
                    result = "服务器未收到手机的KT SMS";
                    break;
                case ERR_REG_CODE_502:
                    result = "服务器失败";
                    break;
                case ERR_REG_CODE_508:
                    result = "保留邮箱绑定失败";
                    break;
                // Response codes use narrower wording than GetErrMsgFromCode2: 8201 is a version
                // mismatch, 8202 an original-password error and 8204 a missing user. 8200 and 8299
                // have no case and yield null.
                case RES_EVERSION:
                    result = "客户端版本不匹配";
                    break;
                case RES_EUIDPASS:
                    result = "原密码错误";
                    break;
                case RES_ENONEXIST:
                    result = "不存在该用户";
                    break;
                case RES_EACCESS:
                    result = "由于密保等安全设置，无法更改密码";
                    break;
                case RES_ETIMEOUT:
                    result = "超时";
                    break;
                case RES_EPARAM:
                    result = "参数错误";
                    break;
                case RES_ECONNECTION:
                    result = "网络连接出现问题";
                    break;
                case RES_EFREQUENTLY:
                    result = "操作太过频繁";
                    break;
                case RES_EEXIST:
                    result = "对象已经存在";
                    break;
                case RES_ESIZE_LIMIT:
                    result = "大小超过限制";
                    break;
                // 8220 reads as operation not supported, without the leading space present in
                // GetErrMsgFromCode2's text.
                case RES_ENOT_SUPPORTED:
                    result = "不支持该操作";
                    break;
                // Unmatched codes leave result null, which callers must check before displaying or
                // concatenating it.
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// 一般错误提示操作
        /// </summary>
        public static void ShowCommonErrMessage(int errcode, string defErrMsg)
        {
            // This uses the null-returning lookup, not GetErrMsgFromCode2, whose default text
            // would never let the fallback apply.
            string msg = GetErrMsgFromCode(errcode);
            // Only null triggers the fallback; an empty defErrMsg is shown as given.
            if (msg == null)
                msg = defErrMsg;
            System.Windows.MessageBox.Show(msg, "提示", System.Windows.MessageBoxButton.OK);
        }
        #region common_error_from_client
        /// <summary>
        /// ERR_NONE is the zero that GetErrMsgFromCode2 returns early on; neither switch has a case
        /// for it.
        /// </summary>
        public const int ERR_NONE = 0;// 没有错误
        public const int ERR_PARSEIP = 1; // 解析服务器IP地址出错
        public const int ERR_GETSERVERIP = 2; // 获取服务器地址出错
        public const int ERR_POST_HTTPREQ = 3;//发送http请求时异常
        public const int ERR_GET_RESPONSE = 4;//得到http响应时异常
        public const int ERR_PARSE_XML = 5; // 解析XML异常
        /// <summary>
        /// Has a case only in GetErrMsgFromCode2.
        /// </summary>
        public const int ERR_RESPONSE_INVALID = 6; // http返回状态码不对
        /// <summary>
        /// ERR_UNKNOWN has no case in either lookup: GetErrMsgFromCode2 falls to its default text
        /// and GetErrMsgFromCode returns null.
        /// </summary>
        public const int ERR_UNKNOWN = 7; // 未知
        #endregion

        #region Immessage
        /// <summary>
        /// Neither lookup maps ERR_IM_CODE, so it produces the unknown-error text or null depending
        /// on the method.
        /// </summary>
        public const int ERR_IM_CODE = 8000; // immessage中的错误
        #endregion

        #region response_code
        /// <summary>
        /// Response codes lie between 8200 and 8299. They must stay distinct from every other group
        /// because both switches mix all groups in one statement.
        /// </summary>
        public const int RES_SUCCESS = 8200;//没有错误
        public const int RES_EVERSION = 8201;//客户端版本/通讯录不对
        public const int RES_EUIDPASS = 8202;//密码错误
        public const int RES_ENONEXIST = 8204;//目标(对象或用户)不存在
        public const int RES_EACCESS = 8205;//由于密保等安全设置，无法更改密码
        public const int RES_ETIMEOUT = 8208;//超时
        public const int RES_EPARAM = 8214;//参数错误
        public const int RES_ECONNECTION = 8215;//网络连接出现问题
        public const int RES_EFREQUENTLY = 8216;//操作太过频繁
        public const int RES_EEXIST = 8217;//对象已经存在
        public const int RES_ESIZE_LIMIT = 8219;//大小超过限制
        public const int RES_ENOT_SUPPORTED = 8220;// 不支持
        /// <summary>
        /// 8299 has a case only in GetErrMsgFromCode2.
        /// </summary>
        public const int RES_EUNKNOWN = 8299;//不知道什么错误
        #endregion

        #region reg_error_code
        /// <summary>
        /// The base value 7000 itself has no case. Each named registration constant is 7000 plus
        /// its suffix, for example ERR_REG_CODE_301 = 7301, which keeps the group clear of the
        /// mail-server range ending at 1006.
        /// </summary>
        public const int ERR_REG_CODE = 7000;
        public const int ERR_REG_CODE_003 = 7003;//发送http请求时异常
        public const int ERR_REG_CODE_004 = 7004;//得到http响应时异常
        public const int ERR_REG_CODE_005 = 7005;//解析XML异常
        public const int ERR_REG_CODE_301 = 7301;//发送注册码失败
        public const int ERR_REG_CODE_400 = 7400;//URS账号已经存在
        public const int ERR_REG_CODE_401 = 7401;//URS账号不存在
        public const int ERR_REG_CODE_402 = 7402;//URS账号已经绑定手机号
        public const int ERR_REG_CODE_403 = 7403;//密码验证错误
        public const int ERR_REG_CODE_404 = 7404;//指定手机号码已经绑定URS账号，不能重复绑定
        public const int ERR_REG_CODE_405 = 7405;//绑定失败
        public const int ERR_REG_CODE_406 = 7406;//不支持此类型帐号(目前仅支持163.com,126.com,yeah.net，敬请期待)
        public const int ERR_REG_CODE_410 = 7410;//请求验证码频率过快
        public const int ERR_REG_CODE_411 = 7411;//请求验证码次数过多
        public const int ERR_REG_CODE_412 = 7412;//验证码验证失败
        public const int ERR_REG_CODE_420 = 7420;//创建POP账号失败
        public const int ERR_REG_CODE_421 = 7421;//POP账号密码错误
        public const int ERR_REG_CODE_422 = 7422;//验证POP账号超时
        public const int ERR_REG_CODE_423 = 7423;//POP服务器地址错误
        public const int ERR_REG_CODE_500 = 7500;//服务器忙请过段时间重试
        public const int ERR_REG_CODE_501 = 7501;//服务器未收到手机的KT SMS
        public const int ERR_REG_CODE_502 = 7502;//服务器失败
        public const int ERR_REG_CODE_508 = 7508;//保留邮箱绑定失败
        #endregion

        #region nmmp_code
        /// <summary>
        /// Each mail-server constant's value equals its suffix and lies between 10 and 1006, so it
        /// cannot collide with the 7000 or 8200 groups.
        /// </summary>
        public const int ERR_NMMP_CODE_10 = 10;// 帐户格式错误。
        public const int ERR_NMMP_CODE_201 = 201;// URS验证成功,未进行Coremail登录操作。
        public const int ERR_NMMP_CODE_211 = 211;// Coremail登录成功，处理返回信息时异常。
        public const int ERR_NMMP_CODE_321 = 321;// 加密串解密超时。
        public const int ERR_NMMP_CODE_400 = 400;// URS验证参数缺失。
        public const int ERR_NMMP_CODE_401 = 401;// URS验证参数格式错误。
        public const int ERR_NMMP_CODE_402 = 402;// URS验证，用户不存在。
        public const int ERR_NMMP_CODE_403 = 403;// URS验证，密码错误。
        public const int ERR_NMMP_CODE_404 = 404;// URS验证，连接URS验证服务器失败。
        public const int ERR_NMMP_CODE_405 = 405;// URS验证，密码错误，达到错误次数限制。
        public const int ERR_NMMP_CODE_409 = 409;// URS验证，其他错误。
        public const int ERR_NMMP_CODE_410 = 410;// Coremail登录，参数缺失。
        public const int ERR_NMMP_CODE_412 = 412;// Coremail登录，用户不存在，或未激活邮箱。
        /// <summary>
        /// 413 is a session timeout but is not in IsNeedRelogin, so it shows a message without
        /// starting ReLogin.
        /// </summary>
        public const int ERR_NMMP_CODE_413 = 413;// Coremail登录，session超时。
        public const int ERR_NMMP_CODE_414 = 414;// Coremail登录，连接登录服务器失败。
        public const int ERR_NMMP_CODE_415 = 415;// Coremail登录，用户已被禁用。
        public const int ERR_NMMP_CODE_416 = 416;// Coremail登录，用户已被冻结。
        public const int ERR_NMMP_CODE_417 = 417;// Coremail登录，用户状态错误。
        public const int ERR_NMMP_CODE_419 = 419;// Coremail登录，其他错误。
        public const int ERR_NMMP_CODE_500 = 500;// 尚未支持的域名。
        public const int ERR_NMMP_CODE_503 = 503;// 邮件后端服务器异常。
        public const int ERR_NMMP_CODE_510 = 510;// 服务器后端网络异常。
        public const int ERR_NMMP_CODE_600 = 600;// 非法请求。
        public const int ERR_NMMP_CODE_601 = 601;// 非法参数。
        /// <summary>
        /// IsNeedRelogin treats 602 as a session-loss code.
        /// </summary>
        public const int ERR_NMMP_CODE_602 = 602;// 非法会话。
        public const int ERR_NMMP_CODE_603 = 603;// 信件Part不是嵌套信。
        /// <summary>
        /// IsNeedRelogin also treats 604 as a session-loss code.
        /// </summary>
        public const int ERR_NMMP_CODE_604 = 604;// 会话未通过安全检查。
        public const int ERR_NMMP_CODE_605 = 605;// 验证密码失败。
        public const int ERR_NMMP_CODE_606 = 606;// 操作不允许。
        public const int ERR_NMMP_CODE_620 = 620;// 邮件不存在。
        public const int ERR_NMMP_CODE_621 = 621;// 邮件不存在。
        public const int ERR_NMMP_CODE_622 = 622;// 邮件不存在。
        public const int ERR_NMMP_CODE_623 = 623;// 服务器错误。
        public const int ERR_NMMP_CODE_624 = 624;// 服务器错误。
        public const int ERR_NMMP_CODE_625 = 625;// 流量超过限制。
        public const int ERR_NMMP_CODE_650 = 650;// 超过最大文件夹个数限制。
        public const int ERR_NMMP_CODE_651 = 651;// 找不到指定的父文件夹。
        public const int ERR_NMMP_CODE_652 = 652;// 文件夹名称重复。
        public const int ERR_NMMP_CODE_653 = 653;// 非法文件夹名称。
        public const int ERR_NMMP_CODE_654 = 654;// 保留的文件夹名称。
        public const int ERR_NMMP_CODE_659 = 659;//有子文件夹
        public const int ERR_NMMP_CODE_660 = 660;//有信件
        public const int ERR_NMMP_CODE_671 = 671;//指定父文件夹是原文件夹或者其子文件夹
        /// <summary>
        /// 670 is declared after 671; declaration order has no effect on lookups.
        /// </summary>
        public const int ERR_NMMP_CODE_670 = 670;//代收邮箱账户不存在。
        public const int ERR_NMMP_CODE_1000 = 1000;//代收邮箱帐户已存在
        public const int ERR_NMMP_CODE_1001 = 1001;//代收邮箱文件夹不存在
        public const int ERR_NMMP_CODE_1002 = 1002;//代收邮箱服务器填写有误
        public const int ERR_NMMP_CODE_1003 = 1003;//代收邮箱服务器连接超时
        public const int ERR_NMMP_CODE_1004 = 1004;//代收邮箱用户名称填写有误
        public const int ERR_NMMP_CODE_1005 = 1005;//代收邮箱用户名或密码填写有误
        public const int ERR_NMMP_CODE_1006 = 1006;//邮件代收操作正在执行
        #endregion

        #region platform_code//ipplatform_res.h
        /// <summary>
        /// Platform constants, like the mail-server ones, equal their suffix; only
        /// GetErrMsgFromCode2 turns them into text.
        /// </summary>
        public const int ERR_NMMP_CODE_16777216 = 16777216;//强制关闭流
        public const int ERR_NMMP_CODE_16777316 = 16777316;//不支持的协议版本
        public const int ERR_NMMP_CODE_33554432 = 33554432;//服务器特性不支持
        /// <summary>
        /// The only platform code that IsNeedRelogin checks.
        /// </summary>
        public const int ERR_NMMP_CODE_50331648 = 50331648;//网络不可达
        public const int ERR_NMMP_CODE_67108864 = 67108864;//请求失败: 请检查网络设置
        public const int ERR_NMMP_CODE_67108964 = 67108964;//AWE_READ_URI_ERRORREAD URI资源调用失败
        public const int ERR_NMMP_CODE_83886080 = 83886080;//状态异常
        public const int ERR_NMMP_CODE_100663296 = 100663296;//指令格式错误
        public const int ERR_NMMP_CODE_117440512 = 117440512;//不支持
        public const int ERR_NMMP_CODE_134217728 = 134217728;//权限禁止
        public const int ERR_NMMP_CODE_150994944 = 150994944;//服务器忙碌
        #endregion
    }
}
