/*
 * Loads and saves the current user's sex and avatar image path in an XML file under the
 * application folder, keyed by GlobalVar.RealName. GetUserInfo reads the file into a shared model
 * and sets GlobalVar.IsDefaultHeaderImg. When nothing usable is stored, it falls back to the
 * bundled boy picture. SaveUserInfo updates the matching user element or appends a new one. Both
 * expect a users root whose user elements carry a UserName attribute and UserSex then UserImage
 * children, the order SaveUserInfo writes them in.
 */
using SimWanClient.mileFen.Dalrelio.Common;
using System;
using System.IO;
using System.Xml;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    class SaveUserInfoXML
    {
        /// <summary>
        /// Both paths are built from the application base directory. The image folder ends with a
        /// separator so a file name can be added by plain concatenation, for example the folder
        /// plus boy.jpg.
        /// </summary>
        static string _userInfoFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserInfo\userInfo.xml");

        static string _userImageFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UserInfo\Image\");

       /// <summary>
       /// GetUserInfo replaces this with a new model on every call, so a model returned earlier is
       /// not changed by later loads.
       /// </summary>
       static SaveUserXMLInfoModel _userXMLModel;

        
        public static SaveUserXMLInfoModel GetUserInfo()
        {
            _userXMLModel = new SaveUserXMLInfoModel();
            if (File.Exists(_userInfoFile))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the XmlDocument does not fetch external DTDs or entities
                    // while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(_userInfoFile);
                    XmlNodeList xmlNodelist = xmlDoc.SelectSingleNode("users").ChildNodes;

                    // Defaults are set before the search, so a file with no entry for this user
                    // still yields sex "1" and the boy picture.
                    _userXMLModel.UserName = GlobalVar.RealName;
                    _userXMLModel.UserSex = "1";
                    _userXMLModel.UserImage = _userImageFolder + "boy.jpg";
                    GlobalVar.IsDefaultHeaderImg = true;

                    // The loop does not stop on a match, so if several elements share the user
                    // name the last one wins. Children are read by position: index 0 is the sex
                    // and index 1 the image path.
                    foreach (XmlNode xn in xmlNodelist)
                    {
                        XmlElement xe = (XmlElement)xn;
                        if (xe.GetAttribute("UserName") == GlobalVar.RealName)
                        {
                            _userXMLModel.UserName = GlobalVar.RealName;
                            _userXMLModel.UserSex = xe.ChildNodes[0].InnerText;
                            if (File.Exists(xe.ChildNodes[1].InnerText))
                            {
                                // Only a stored image other than the two bundled pictures clears
                                // the default flag, so a custom picture counts as non-default.
                                if (xe.ChildNodes[1].InnerText != _userImageFolder + "boy.jpg" && xe.ChildNodes[1].InnerText != _userImageFolder + "girl.jpg")
                                    GlobalVar.IsDefaultHeaderImg = false;
                                else 
                                {
                                    GlobalVar.IsDefaultHeaderImg = true;
                                }
                                _userXMLModel.UserImage = xe.ChildNodes[1].InnerText;
                            }
                            else
                            {
                                // When the stored image file is missing, the picture follows the
                                // sex: "1" gives boy.jpg and any other value gives girl.jpg.
                                if (_userXMLModel.UserSex == "1")
                                    _userXMLModel.UserImage = _userImageFolder + "boy.jpg";
                                else
                                {
                                    _userXMLModel.UserImage = _userImageFolder + "girl.jpg";
                                }
                                GlobalVar.IsDefaultHeaderImg = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any load or parse error is logged, and the model is returned with whatever
                    // fields were set before the failure.
                    ClientLog.Log.Error("App GetUserCommonInfo error:", ex);
                }
            }
            else
            {
                _userXMLModel.UserName = GlobalVar.RealName;
                _userXMLModel.UserSex = "1";
                GlobalVar.IsDefaultHeaderImg = true;
                _userXMLModel.UserImage = _userImageFolder + "boy.jpg";
            }
            return _userXMLModel;
        }

        /// <summary>
        /// Writes the model's sex and image under GlobalVar.RealName; the model's own UserName is
        /// not used. The first matching element is updated in place and saved, then the method
        /// returns. With no match, or with no file, control falls through and a new user element is
        /// appended.
        /// </summary>
        public static void SaveUserInfo(SaveUserXMLInfoModel userModel)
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
                            XmlNodeList children = xe.ChildNodes;
                            foreach (XmlNode child in children)
                            {
                                XmlElement xel = (XmlElement)child;
                                if (xel.Name == "UserSex")
                                    xel.InnerText = userModel.UserSex;
                                if (xel.Name == "UserImage")
                                    xel.InnerText = userModel.UserImage;
                            }
                            xmlDoc.Save(_userInfoFile);
                            return;
                        }
                    }
                }
                else
                {
                    // A new file gets an XML declaration and an empty users root, so the append
                    // below finds a parent.
                    XmlNode xmlNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                    xmlDoc.AppendChild(xmlNode);
                    XmlElement root = xmlDoc.CreateElement("", "users", "");
                    xmlDoc.AppendChild(root);
                }

                XmlNode node = xmlDoc.SelectSingleNode("users");
                XmlElement userElement = xmlDoc.CreateElement("user");
                userElement.SetAttribute("UserName", GlobalVar.RealName);

                XmlElement sexElement = xmlDoc.CreateElement("UserSex");
                sexElement.InnerText = userModel.UserSex;
                userElement.AppendChild(sexElement);

                XmlElement imageElement = xmlDoc.CreateElement("UserImage");
                imageElement.InnerText = userModel.UserImage;
                userElement.AppendChild(imageElement);

                node.AppendChild(userElement);
                xmlDoc.Save(_userInfoFile);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("SaveUserInfoManager::SaveUserInfo : App SaveUserCommonInfo error:", ex);
            }

        }

    }
}
