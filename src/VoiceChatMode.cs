/*
 * Voice chat modes; each Description attribute holds a settings text key that can be read through
 * reflection.
 */
using System.ComponentModel;

public enum VoiceChatMode
{
    [Description("setting_voicechat_deactivated")]
    Deactivated,
    [Description("setting_voicechat_pushtotalk")]
    PushToTalk,
    [Description("setting_voicechat_toggle")]
    Toggle,
    [Description("setting_voicechat_alwaysactive")]
    AlwaysActive
}
