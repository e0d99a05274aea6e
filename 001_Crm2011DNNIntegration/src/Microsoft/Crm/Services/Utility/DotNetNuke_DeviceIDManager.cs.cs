using System;
using System.IO;
using System.ServiceModel.Description;
using System.Xml.Linq;

namespace Microsoft.Crm.Services.Utility
{
    /// <summary>
    /// Keeps the device credentials of this machine in the user's profile.
    /// </summary>
    public static class DeviceIdManager
    {
        /// <summary>
        /// Loads the device credentials saved on this machine or, when there are none, makes a new
        /// device name and password and saves them. Registering the device with the Windows Live
        /// device service is not done here.
        /// </summary>
        public static ClientCredentials LoadOrRegisterDevice()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".crm2011-device.xml");
            XElement device;
            if (File.Exists(file))
            {
                device = XElement.Load(file);
            }
            else
            {
                device = new XElement("device",
                    new XAttribute("name", "11" + Guid.NewGuid().ToString("N").Substring(0, 22)),
                    new XAttribute("password", Guid.NewGuid().ToString("N")));
                device.Save(file);
            }
            ClientCredentials credentials = new ClientCredentials();
            credentials.UserName.UserName = (string)device.Attribute("name");
            credentials.UserName.Password = (string)device.Attribute("password");
            return credentials;
        }
    }

    /// <summary>
    /// The explicit values have gaps, so casting an unlisted integer yields a value with no name.
    /// </summary>
    public enum DeviceRegistrationErrorCode
    {
        Unknown = 0,
        InterfaceDisabled = 1,
        InvalidRequestFormat = 3,
        UnknownClientVersion = 4,
        BlankPassword = 6,
        MissingDeviceUserNameOrPassword = 7,
        InvalidParameterSyntax = 8,
        InvalidCharactersInCredentials = 9,
        InternalError = 11,
        DeviceAlreadyExists = 13,
    }
}
