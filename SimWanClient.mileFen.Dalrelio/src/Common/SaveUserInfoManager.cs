/*
 * Loads and saves per-user client settings in an XML file under the application's @config folder:
 * login name, remembered password, remember flag, media volume, sex, nickname and a share setting.
 * GetUserInfo reads the file once, pushes volume, sex and share values into GlobalVar, and caches
 * the resulting model for later calls. SaveUserInfo writes the model and the current GlobalVar
 * values back, updating the existing file or creating a new one. Passwords are encrypted with
 * Windows DPAPI for the current user, base64 encoded and stored behind a prefix of random letters
 * that the reader strips.
 */
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// 管理用户数据信息
    /// </summary>
    public class SaveUserInfoManager
    {
        // 密码前缀随机字符的个数
        private static int _pwdPrefixLength = 3;
        private static string _userInfoFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "@config", "user.xml");
        /// <summary>
        /// Set on the first GetUserInfo call and never replaced, so GetUserInfo does not reread the
        /// file once it holds a model.
        /// </summary>
        private static SaveUserInfoModel _userModel;

        /// <summary>
        /// 获取用户的一些本地数据
        /// </summary>
        /// <returns></returns>
        public static SaveUserInfoModel GetUserInfo()
        {
            if (_userModel != null) return _userModel;
            _userModel = new SaveUserInfoModel();
            if (File.Exists(_userInfoFile))
            {
                try
                {
                    XElement xml = XElement.Load(_userInfoFile);
                    // UserSex is read without a null check, so a file lacking it throws into the
                    // catch, which resets volume and share to defaults and leaves the model empty.
                    GlobalVar.UserSex = xml.Element("UserSex").Value;
                    if (xml.Element("QQZoneShare") != null)
                    {
                        GlobalVar.QQZoneShare = xml.Element("QQZoneShare").Value;
                    }
                    XElement el = xml.Element("UserName");
                    // Without a UserName element the rest is skipped and only the default volume
                    // is set; the share value read above is kept.
                    if (el != null)
                    {
                        _userModel.UserName = el.Value;
                        el = xml.Element("Volume");
                        double vol;
                        // An unparsable volume leaves MediaVolume as it was rather than applying
                        // the 0.7 default; a missing Volume element throws into the catch.
                        bool isOk = double.TryParse(el.Value, out vol);
                        if (isOk)
                        {
                            GlobalVar.MediaVolume = vol;
                        }
                        el = xml.Element("UserPwd");
                        if (el != null)
                        {
                            // Drops the three-letter prefix before decoding, so a stored QZK
                            // followed by base64 yields the protected bytes; a value shorter than
                            // the prefix decodes to an empty array.
                            byte[] pwd = Convert.FromBase64String(el.Value.Length < _pwdPrefixLength ? "" : el.Value.Substring(_pwdPrefixLength));
                            try
                            {
                                pwd = ProtectedData.Unprotect(pwd, null, DataProtectionScope.CurrentUser);
                            }
                            catch (CryptographicException)
                            {
                                // A password saved before it was protected is read as it is; the next save protects it.
                            }
                            // Decoded with Encoding.Default, the same encoding SaveUserInfo uses
                            // to turn the password into bytes.
                            _userModel.Password = Encoding.Default.GetString(pwd);
                        }
                        el = xml.Element("RememberInfo");
                        // Convert.ToBoolean accepts the true or false text written on save; any
                        // other text throws into the catch.
                        _userModel.RememberLogin = Convert.ToBoolean(el.Value);
                    }
                    else
                    {
                        GlobalVar.MediaVolume = 0.7;
                    }
                }
                catch (Exception ex)
                {
                    GlobalVar.MediaVolume = 0.7;
                    GlobalVar.QQZoneShare = "/";
                    ClientLog.Log.Error("App GetUserCommonInfo error:", ex);
                }
            }
            else
            {
                //此为默认音量
                GlobalVar.MediaVolume = 0.7;
                GlobalVar.QQZoneShare = "/";
            }
            return _userModel;
        }

        public static void SaveUserInfo(SaveUserInfoModel userModel)
        {
            try
            {
                if (File.Exists(_userInfoFile))
                {
                    XElement xml = XElement.Load(_userInfoFile);
                    // Protect runs before any element is set, so a null password throws, and the
                    // whole save is logged and skipped without changing the file.
                    string savedPwd = String.Format("{0}{1}", GetRandomPrefix(), Convert.ToBase64String(ProtectedData.Protect(Encoding.Default.GetBytes(userModel.Password), null, DataProtectionScope.CurrentUser)));
                    // SetElementValue updates an existing element or adds a missing one, and a
                    // null value removes the element, so an empty nickname drops UserNickName from
                    // the file.
                    xml.SetElementValue("Volume", GlobalVar.MediaVolume.ToString());
                    xml.SetElementValue("UserNickName", userModel.UserNickName);
                    xml.SetElementValue("UserSex", GlobalVar.UserSex);
                    xml.SetElementValue("QQZoneShare", GlobalVar.QQZoneShare);

                    xml.SetElementValue("UserName", userModel.UserName);
                    xml.SetElementValue("UserPwd", savedPwd);
                    xml.SetElementValue("RememberInfo", userModel.RememberLogin);
                    xml.Save(_userInfoFile);
                }
                else
                {
                    string savedPwd = String.Format("{0}{1}", GetRandomPrefix(), Convert.ToBase64String(ProtectedData.Protect(Encoding.Default.GetBytes(userModel.Password), null, DataProtectionScope.CurrentUser)));
                    // A new file gets the same element names the reader looks for, under a root
                    // named user.
                    XElement xml = new XElement("user",
                                                new XElement("Volume", GlobalVar.MediaVolume),
                                                new XElement("UserNickName", GlobalVar.HeadUserName),
                                                new XElement("UserSex", GlobalVar.UserSex),
                                                new XElement("QQZoneShare", GlobalVar.QQZoneShare),
                                                new XElement("UserName", userModel.UserName), new XElement("UserPwd", savedPwd), new XElement("RememberInfo", userModel.RememberLogin));
                    xml.Save(_userInfoFile);
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SaveUserInfoManager::SaveUserInfo : App SaveUserCommonInfo error:", ex);
            }
        }

        public static string GetRandomPrefix()
        {
            StringBuilder sb = new StringBuilder();
            Random r = new Random();
            for (int i = 0; i < _pwdPrefixLength; i++)
            {
                // The upper bound of Next is exclusive, so each character is an uppercase letter
                // from A to Z.
                sb.Append((char)r.Next(65, 91));
            }
            return sb.ToString();
        }
    }
}
