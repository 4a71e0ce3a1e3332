/*
 * Holds one permission choice for a list: a display name paired with the AuthoTypeEnum code it
 * stands for.
 */
namespace LOCKet.Model
{
    public class LocketPermissionComboxItem
    {
        private string m_PermissionName;

        public string PermissionName
        {
            get { return m_PermissionName; }
            set { m_PermissionName = value; }
        }
        private AuthoTypeEnum m_PermissionCode;

        public AuthoTypeEnum PermissionCode
        {
            get { return m_PermissionCode; }
            set { m_PermissionCode = value; }
        }
        private bool m_IsActived;

        public bool IsActived
        {
            get { return m_IsActived; }
            set { m_IsActived = value; }
        }
    }
}
