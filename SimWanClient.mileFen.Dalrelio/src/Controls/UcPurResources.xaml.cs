/*
 * Lets a logged-in user unlock resources with a study card or go to online ordering. A card number
 * is checked against a pattern of letters, digits, whitespace, question marks and hyphens.
 * ProServerEvent is then raised with the card, the verification code and this control, and a new
 * verification image is fetched. Ordering online switches to the success grid, hosts a
 * UcPurSucceece whose SucceeceEvent is passed out as this control's own, and opens the ordering
 * site; the other links open configured pages or start a free trial exam.
 */
using System;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using SimWanClient.mileFen.Dalrelio.Common;
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Notice;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// 开通资源
    /// </summary>
    public partial class UcPurResources : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// 卡号规则，英文数字横杠
        /// </summary>
        private const string RuleCardNum = "^[0-9a-zA-Z\\s?-]+$";
        /// <summary>
        ///  开通资源事件
        /// </summary>
        public event EventHandler<ProServerEventArgs> ProServerEvent;
        /// <summary>
        /// Raised when the hosted UcPurSucceece raises its own SucceeceEvent, with that control's
        /// sender and args.
        /// </summary>
        public event EventHandler<EventArgs> SucceeceEvent;

        /// <summary>
        /// 构造方法
        /// </summary>
        public UcPurResources()
        {
            InitializeComponent();
            btnOrderOnlin.Click += BtnOrderOnlin_Click;
            btnProServer.Click += BtnProServer_Click;
            Loaded += UcPurResources_Loaded;
            // Checking on lost focus shows the rule error early; ProServer repeats the check
            // before raising the event.
            tbCardNumber.LostFocus += TxtCardNumLostFocus;
            tbCardNumber.Loaded += tbCardNumber_Loaded;
            rExperience.MouseLeftButtonUp += RExperience_MouseLeftButtonUp;
            imgVerificationCode.MouseLeftButtonUp += ImgVerificationCode_MouseLeftButtonUp;
            rStudyCardInstructions.MouseLeftButtonUp += rStudyCardInstructions_MouseLeftButtonUp;//学习卡使用说明
            rOnlonBuyInstructions.MouseLeftButtonUp += rOnlonBuyInstructions_MouseLeftButtonUp;//在线订购说明  
        }


        /// <summary>
        /// 匹配字符串
        /// </summary>
        /// <param name="info"></param>
        /// <param name="rules"></param>
        /// <returns></returns>
        private static Boolean IsMatchRules(string info, string rules)
        {
            // A new Regex is built on each call from the given pattern. With the card rule,
            // AB12-34 and AB 12 match, while AB_12 fails on the underscore and an empty string
            // fails because + needs at least one character.
            var regexsend = new Regex(rules);
            return regexsend.IsMatch(info);
        }

        private void GetCodeModel()
        {  //获取验证码
            // Uses the logged-in user's name, so GlobalVar.UserInfo must be set; if no model comes
            // back, the old image stays.
            var validateCodeModel = UserRequest.GetValidateCode(GlobalVar.UserInfo.UserName);
            if (validateCodeModel != null)
            {
                imgVerificationCode.Source = CommHelper.GetImage(validateCodeModel.ImageBuffer);
            }
        }

        /// <summary>
        /// 开通资源响应事件
        /// </summary>
        private void ProServer()
        {
            // An empty card is rejected here because CheckCardNum treats empty text as valid.
            if (string.IsNullOrEmpty(tbCardNumber.Text.Trim()))
            {
                tbErrorMessage.Text = "输入学习卡错误或未输入学习卡号！";
                return;
            }
            if (!CheckCardNum()) return;
            var proServerEventArgs = new ProServerEventArgs(tbCardNumber.Text.Trim(),
                                                       tbVerificationCode.Text.Trim(), this);
            // Subscribers receive a new object as sender, so they must use the args'
            // UcPurchasedResources to reach this control.
            if (ProServerEvent != null) ProServerEvent(new object(), proServerEventArgs);
            // The verification image is refreshed after every attempt that reaches the event,
            // whatever the handlers did.
            GetCodeModel();
        }

        private bool CheckCardNum()
        {
            // Empty text returns true without touching the error text, so leaving an empty box
            // neither clears nor sets a message.
            if (!string.IsNullOrEmpty(tbCardNumber.Text.Trim()))
            {
                //如果符合正则表达式
                if (IsMatchRules(tbCardNumber.Text.Trim(), RuleCardNum))
                {

                    tbErrorMessage.Text = "";
                    return true;
                }
                else
                {
                    tbErrorMessage.Text = "输入的卡号不符合规则，请重新输入！";
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// 开通资源事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnProServer_Click(object sender, RoutedEventArgs e)
        {
            ProServer();
        }

        private void UcPurResources_Loaded(object sender, RoutedEventArgs e)
        {
            GetCodeModel();
        }


        /// <summary>
        /// 响应用户订购在线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOrderOnlin_Click(object sender, RoutedEventArgs e)
        {
            //开始订购，跳转资源订购成功页面，跳转到外部
            proServerGrid.Visibility = Visibility.Hidden;
            // The card form is hidden and the success grid shown before the browser opens.
            buySuccessGrid.Visibility = Visibility.Visible;

            var ucPurSucceece = new UcPurSucceece();
            //通过ucPurSucceece控件暴露出 SucceeceEvent 事件
            ucPurSucceece.tbMessageInfo.Text = "成功订购资源后，请单击【订购成功】按钮刷新试卷资源\n列表；\n\r未成功订购资源，您可返回首页选择其他学习模块或关闭\n客户端。";
            // The new control's success event is forwarded through this control's SucceeceEvent.
            ucPurSucceece.SucceeceEvent += UcPurchasedResources_SucceeceEvent;
            // Each click of the order button creates and adds a new UcPurSucceece.
            spBuySuccess.Children.Add(ucPurSucceece);
            string linkers = CommHelper.ReadAppConfig("linkers", "DGWebsite");
            CommHelper.OpenUrlInBrowser(linkers, true, "");

        }

        /// <summary>
        /// 订购成功页面订购成功事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcPurchasedResources_SucceeceEvent(object sender, EventArgs e)
        {
            // Passes on the original sender and args unchanged, and does nothing when there are no
            // subscribers.
            if (SucceeceEvent != null) SucceeceEvent(sender, e);
        }





        /// <summary>
        /// 卡号失去焦点验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtCardNumLostFocus(object sender, RoutedEventArgs e)
        {
            CheckCardNum();
        }

        /// <summary>
        /// 刷新验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgVerificationCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GetCodeModel();
        }

        //免费体验
        private void RExperience_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The trial paper id comes from the freeRes section of the app config, and the exam
            // starts in ExperienceMode.
            var paperId = CommHelper.ReadAppConfig("freeRes", "FreePaperGD");
            NoticeProxy.GetInstance().StartExam(paperId, Guid.Empty.ToString(),
                                                ExamType.ExperienceMode.ToString(),
                                                "免费体验", false);
        }

        /// <summary>
        /// 在线订购说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rOnlonBuyInstructions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each instructions link reads its own key from the linkers section of the config.
            string url = CommHelper.ReadAppConfig("linkers", "SubscribeDescWebSite");
            
            CommHelper.OpenUrlInBrowser(url, true, "");
        }
        /// <summary>
        /// 学习卡使用说明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rStudyCardInstructions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            string url = CommHelper.ReadAppConfig("linkers", "StudyCardDescWebsite");
            CommHelper.OpenUrlInBrowser(url, true, "");

        }

        /// <summary>
        /// Puts the caret in the card box as soon as it loads.
        /// </summary>
        private void tbCardNumber_Loaded(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Controls.TextBox)sender).Focus();
        }

    }

    /// <summary>
    /// 开通资源参数类
    /// </summary>
    public class ProServerEventArgs : EventArgs
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="cardNumber">卡号</param>
        /// <param name="verificationCode">验证码</param>
        /// <param name="ucPurchasedResources"></param>
        public ProServerEventArgs(string cardNumber, string verificationCode, UcPurResources ucPurchasedResources)
        {
            // Values are stored through the properties without checks; ProServer has already
            // trimmed and checked the card before building these args.
            CardNumber = cardNumber;
            VerificationCode = verificationCode;
            UcPurchasedResources = ucPurchasedResources;
        }
        /// <summary>
        /// 学习卡号
        /// </summary>
        private string cardNumber;
        /// <summary>
        /// 验证码
        /// </summary>
        private string verificationCode;
        /// <summary>
        /// UC
        /// </summary>
        private UcPurResources UcPurResources;
        /// <summary>
        /// 学习卡号
        /// </summary>
        public string CardNumber
        {
            get
            {
                return this.cardNumber;
            }
            set
            {
                this.cardNumber = value;
            }
        }

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerificationCode
        {
            get
            {
                return this.verificationCode;
            }
            set
            {
                this.verificationCode = value;
            }
        }

        /// <summary>
        /// Returns the control that raised the event, which is how handlers reach it, since the
        /// sender is a bare object.
        /// </summary>
        public UcPurResources UcPurchasedResources
        {
            get
            {
                // The backing field has the same name, UcPurResources, as the control's type.
                return this.UcPurResources;
            }
            set
            {
                this.UcPurResources = value;
            }
        }
    }
}
