using BepInEx.Configuration;
using UltimateServerControl.Webhooks;

namespace UltimateServerControl.Core
{
    /// <summary>
    /// General settings; the webhook sections follow from WebhookConfigs.
    /// </summary>
    public static class Config
    {
        private const string Section = "01 - General Settings";

        public static ConfigEntry<string>? ApiKey { get; private set; }
        public static ConfigEntry<string>? Servers { get; private set; }
        public static ConfigEntry<float>? SecondsBetweenRequests { get; private set; }
        public static ConfigEntry<bool>? SayChatWebhook { get; private set; }

        public static void Initialize(ConfigFile config)
        {
            ApiKey = config.Bind(Section, "01 - API Key", "", "API key of your USC account");
            Servers = config.Bind(Section, "02 - Servers", "", "USC server ids to take commands for, comma-separated");
            SecondsBetweenRequests = config.Bind(Section, "03 - Seconds Between Requests", 5f,
                "Seconds between two requests for pending commands");
            SayChatWebhook = config.Bind(Section, "04 - SayChat Webhook", false,
                "Whether shouts sent by the saychat command (or by fake players) are posted as PlayerShout events");
            WebhookConfigs.Initialize(config);
        }
    }
}
