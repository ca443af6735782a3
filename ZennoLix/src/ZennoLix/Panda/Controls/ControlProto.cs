/*
 * Declares the button, header, visibility and message-box result choices that controls select
 * from.
 */
using Newtonsoft.Json;

namespace ZennoLix.Panda.Controls
{
    public enum OkButton { Ok, OkDontShow, Save }
    public enum HeaderOrButton { Header, Button }
    public enum ControlVisibility { Visible, Disabled, Collapsed }
    public enum MessageBoxResult { Ok, Cancel, OkDontAsk }
}
