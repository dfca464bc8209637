namespace Zennonix.Empathy.WebService.Configuration
{
    /// <summary>
    /// Type of the content the chat transcript is configured to. Any setting != 
    /// PlainText requires the chat transcript to be used as a template.
    /// </summary>
    public enum ChatTranscriptContentType
    {
        /// <summary>
        /// PlainText: The final chat transcript is just plain text. This should be the 
        /// default to make any legacy implementation work without any additional configuration.
        /// This is the only setting which allows the chat transcript to be handled outside the
        /// normal template framework (i.e. use the ressource string 'EMAdmin_PostChatTranscriptSubject' 
        /// instead of the template with the same ID).
        /// </summary>
        PlainText = 0,
        /// <summary>
        /// The default ChatTranscript.htm template contains just the chat transcript.
        /// This still requires the chat transcript to be used as a template. So any customization
        /// which requires the chat transcript to be inluded into the template wheel base on a 
        /// "PlainText" configuartion (e.g. c# template customization) needs cannot be used with 
        /// this setting, but should use 'TemplatePage' instead. 
        /// </summary>
        ChatTranscript = 1,
        /// <summary>
        /// The entire template from the template directory.
        /// </summary>
        TemplatePage = 2,
        /// <summary>
        /// A document configured as static file in the Mediathek.
        /// </summary>
        ExternalDocument = 3,
    }
}
