/*
 * Holds three settable text values for a user: name, sex and image.
 */
namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class SaveUserXMLInfoModel
    {
        public string UserName { get; set; }
        public string UserSex { get; set; }
        public string UserImage { get; set; }
    }
}
