/*
 * Turns one chat channel into a short rich-text preview in a TextMeshPro label. Init stores the
 * channel id and draws at once. While enabled, the component listens to FizzManager: it redraws
 * when that channel changes and re-runs Init when a new preview channel is announced. Each redraw
 * rebuilds the whole text from the channel's current messages, so only the id is kept between
 * draws.
 */
using System.Collections.Generic;
using System.Text;
using BELNEZA.Client;
using Fizz;
using Fizz.Chat;
using TMPro;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The hub's glimpse of the chat: the last few messages of the preview channel, each nickname
    /// in the colour the chat gives that user. It follows the channel while enabled.
    /// </summary>
    public class FizzPreviewChatController : MonoBehaviour
    {
        private const int PREVIEW_MESSAGE_COUNT = 3;

        public TextMeshProUGUI PreviewText;

        private string _channelId;

        public void Init(string channelId)
        {
            _channelId = channelId;
            Refresh();
        }

        private void OnEnable()
        {
            if (FizzManager.Instance != null)
            {
                FizzManager.Instance.ChannelUpdated += OnChannelUpdated;
                // Init is itself the handler, so the announced id replaces _channelId and the
                // label redraws for the new channel.
                FizzManager.Instance.PreviewChannelUpdated += Init;
            }
        }

        private void OnDisable()
        {
            if (FizzManager.Instance != null)
            {
                FizzManager.Instance.ChannelUpdated -= OnChannelUpdated;
                FizzManager.Instance.PreviewChannelUpdated -= Init;
            }
        }

        private void OnChannelUpdated(string channelId)
        {
            if (channelId == _channelId)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            FizzChannel channel = FizzManager.Instance.GetChannelById(_channelId);
            StringBuilder text = new StringBuilder();

            if (channel != null)
            {
                IList<FizzChannelMessage> messages = channel.ChannelMessages;
                // Starts PREVIEW_MESSAGE_COUNT from the end but never below 0: with 5 messages it
                // shows indexes 2 to 4, and with 2 messages it shows both.
                for (int i = Mathf.Max(0, messages.Count - PREVIEW_MESSAGE_COUNT); i < messages.Count; i++)
                {
                    FizzChannelMessage message = messages[i];
                    // The newline goes only between lines, so the text has no trailing break.
                    if (text.Length > 0)
                    {
                        text.Append('\n');
                    }
                    text.AppendFormat("<color=#{0}>{1}</color>: {2}", FizzManager.Instance.GetUserNickColor(message.From, message.To), message.Nick, message.Body);
                }
            }

            // When no channel is found, the empty builder clears the label.
            PreviewText.text = text.ToString();
        }
    }
}
