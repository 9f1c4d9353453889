using System.Collections.Generic;
using System.Threading;
using UltimateServerControl.Webhooks;

namespace UltimateServerControl.Core
{
    /// <summary>
    /// Watches the active random event (raid) and reports when one begins and ends.
    /// </summary>
    public class EventWatcher
    {
        private Timer? _timer;
        private string? _activeEvent;

        public void Activate()
        {
            _timer ??= new Timer(_ => Check(), null, 1000, 1000);
        }

        private void Check()
        {
            var randomEvent = RandEventSystem.instance?.m_activeEvent;
            if (randomEvent?.m_name == _activeEvent) return;

            if (_activeEvent != null)
                Discord.Send(WebhookEvents.EventStop, new Dictionary<string, string> { ["EventName"] = _activeEvent });

            _activeEvent = randomEvent?.m_name;
            if (randomEvent != null)
                Discord.Send(WebhookEvents.EventStart, new Dictionary<string, string>
                {
                    ["EventName"] = randomEvent.m_name,
                    ["Position"] = randomEvent.m_pos.ToString()
                });
        }
    }
}
