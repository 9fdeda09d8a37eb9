// Stand-in for the program's language module (Languages, Languages.Resources): the component's
// strings from ComponentStrings.resx; there is no error-number table here.
using System.Resources;

namespace Languages
{
    public static class Languages
    {
        /// <summary>
        /// Without an error-number table the text stays as it is.
        /// </summary>
        public static string PrefixWithErrorNumber(string text)
        {
            return text;
        }
    }
}

namespace Languages.Resources
{
    public static class ComponentStrings
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Languages.Resources.ComponentStrings", typeof(ComponentStrings).Assembly);

        public static string FeaturesHandler_Activity_HandleOWPActivity_Failure
        {
            get { return ResourceManager.GetString("FeaturesHandler_Activity_HandleOWPActivity_Failure"); }
        }

        public static string FeaturesHandler_Activity_HandleOWPActivity_PasswordNotRequired
        {
            get { return ResourceManager.GetString("FeaturesHandler_Activity_HandleOWPActivity_PasswordNotRequired"); }
        }

        public static string FeaturesHandler_Activity_HandleOWPActivity_Device_Owp_Initialization_Failed
        {
            get { return ResourceManager.GetString("FeaturesHandler_Activity_HandleOWPActivity_Device_Owp_Initialization_Failed"); }
        }

        public static string FeaturesHandler_Activity_HandleOWPActivity_OWP_Is_Not_Enabled_In_Connected_Device
        {
            get { return ResourceManager.GetString("FeaturesHandler_Activity_HandleOWPActivity_OWP_Is_Not_Enabled_In_Connected_Device"); }
        }

        public static string FeaturesHandler_Activity_HandleOWPActivity_Error
        {
            get { return ResourceManager.GetString("FeaturesHandler_Activity_HandleOWPActivity_Error"); }
        }
    }
}
