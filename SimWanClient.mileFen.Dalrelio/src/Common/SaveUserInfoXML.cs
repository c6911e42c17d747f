using SimWanClient.mileFen.Dalrelio.Common;
using System;
using System.IO;
using System.Xml;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    class SaveUserInfoXML
    {
        static string _userInfoFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserInfo\userInfo.xml");

        /// <summary>
        /// A folder path ending in a backslash; file names are appended to it directly.
        /// </summary>
        static string _userImageFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserInfo\Image\");

       static SaveUserXMLInfoModel _userXMLModel;

        
        /// <summary>
        /// Rebuilds the shared model on every call. With no file, or no entry for
        /// GlobalVar.RealName, the user gets sex "1" and boy.jpg and is marked as using the default
        /// picture. If loading fails before those defaults are set, the model comes back with its
        /// fields unset and the error is only logged.
        /// </summary>
        public static SaveUserXMLInfoModel GetUserInfo()
        {
            _userXMLModel = new SaveUserXMLInfoModel();
            if (File.Exists(_userInfoFile))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // No external resources are resolved while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(_userInfoFile);
                    XmlNode xmlNode = xmlDoc.SelectSingleNode("users");
                    XmlNodeList xmlNodelist = xmlDoc.SelectSingleNode("users").ChildNodes;

                    _userXMLModel.UserName = GlobalVar.RealName;
                    _userXMLModel.UserSex = "1";
                    _userXMLModel.UserImage = _userImageFile + "boy.jpg";
                    GlobalVar.IsDefaultHeaderImg = true;

                    // Every matching entry is applied, so with duplicates the last one wins.
                    foreach (XmlNode xn in xmlNodelist)
                    {
                        XmlElement xe = (XmlElement)xn;
                        if (xe.GetAttribute("UserName") == GlobalVar.RealName)
                        {
                            _userXMLModel.UserName = GlobalVar.RealName;
                            // Children are read by position, sex then image, which is the order
                            // SaveUserInfo writes them.
                            _userXMLModel.UserSex = xe.ChildNodes[0].InnerText;
                            if (File.Exists(xe.ChildNodes[1].InnerText))
                            {
                                // Only an existing picture that is neither default path counts as
                                // custom. The comparison is exact.
                                if (xe.ChildNodes[1].InnerText != _userImageFile + "boy.jpg" && xe.ChildNodes[1].InnerText != _userImageFile + "girl.jpg")
                                    GlobalVar.IsDefaultHeaderImg = false;
                                else 
                                {
                                    GlobalVar.IsDefaultHeaderImg = true;
                                }
                                _userXMLModel.UserImage = xe.ChildNodes[1].InnerText;
                            }
                            else
                            {
                                // A missing picture falls back by sex: "1" gives boy.jpg, and any
                                // other value gives girl.jpg.
                                if (_userXMLModel.UserSex == "1")
                                    _userXMLModel.UserImage = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserInfo\Image\") + "boy.jpg";
                                else
                                {
                                    _userXMLModel.UserImage = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserInfo\Image\") + "girl.jpg";
                                }
                                GlobalVar.IsDefaultHeaderImg = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClientLog.Log.Error("App GetUserCommonInfo error:", ex);
                }
            }
            else
            {
                _userXMLModel.UserName = GlobalVar.RealName;
                _userXMLModel.UserSex = "1";
                GlobalVar.IsDefaultHeaderImg = true;
                _userXMLModel.UserImage = _userImageFile + "boy.jpg";
            }
            return _userXMLModel;
        }

        /// <summary>
        /// The entry is keyed by GlobalVar.RealName, not the model's UserName. An existing entry is
        /// updated in place. Otherwise a new one is appended, and the file is created with a
        /// "users" root if absent. Failures are only logged.
        /// </summary>
        public static void SaveUserInfo(SaveUserXMLInfoModel _userModel)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                if (File.Exists(_userInfoFile))
                {
                    xmlDoc.Load(_userInfoFile);
                    XmlNodeList xmlNodelst = xmlDoc.SelectSingleNode("users").ChildNodes;
                    foreach (XmlNode xn in xmlNodelst)
                    {
                        XmlElement xe = (XmlElement)xn;
                        if (xe.GetAttribute("UserName") == GlobalVar.RealName)
                        {
                            XmlNodeList nls = xe.ChildNodes;
                            // Children are matched by name here, and an entry lacking one of them
                            // is not given it.
                            foreach (XmlNode xml in nls)
                            {
                                XmlElement xel = (XmlElement)xml;
                                if (xel.Name == "UserSex")
                                    xel.InnerText = _userModel.UserSex;
                                if (xel.Name == "UserImage")
                                    xel.InnerText = _userModel.UserImage;
                            }
                            xmlDoc.Save(_userInfoFile);
                            return;
                        }
                    }
                }
                else
                {
                    XmlNode xmlNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                    xmlDoc.AppendChild(xmlNode);
                    XmlElement root = xmlDoc.CreateElement("", "users", "");
                    xmlDoc.AppendChild(root);
                }

                XmlNode node = xmlDoc.SelectSingleNode("users");
                XmlElement xmlElement = xmlDoc.CreateElement("user");
                xmlElement.SetAttribute("UserName", GlobalVar.RealName);

                XmlElement xmlElement1 = xmlDoc.CreateElement("UserSex");
                xmlElement1.InnerText = _userModel.UserSex;
                xmlElement.AppendChild(xmlElement1);

                XmlElement xmlElement2 = xmlDoc.CreateElement("UserImage");
                xmlElement2.InnerText = _userModel.UserImage;
                xmlElement.AppendChild(xmlElement2);

                node.AppendChild(xmlElement);
                xmlDoc.Save(_userInfoFile);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SaveUserInfoManager::SaveUserInfo : App SaveUserCommonInfo error:", ex);
            }

        }

    }
}
