/*
 * Keeps one rolling chat log fed by ChatLogic events and draws the current channel's part of it in
 * a window built on first use. Hook subscribes once, so messages are logged even while the window
 * is closed. Open builds the window if needed, shows it and re-applies the saved channel, which
 * asks for that channel's history unless it is whisper. A history reply replaces that channel's
 * entries at the front of the log, while live messages are appended. The window is redrawn only
 * while it is open.
 */
using System.Collections.Generic;
using TorsaVia;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 聊天（ChatLogic：op 9 发言、op 10 历史、推送 9100 → ChatLogic.OnMessage）。频道：世界 1、区服 2、私聊 5
    /// （私聊填对方名字）。打开或换频道时拉历史（私聊没有历史），收到的消息随到随显示；窗口关着时私聊给一条提示。
    /// </summary>
    static class ChatWindow
    {
        /// <summary>
        /// Keep caps the whole log across all channels, not each channel; Shown is how many of the
        /// current channel's newest messages are drawn.
        /// </summary>
        const int Keep = 30, Shown = 12;
        static HotWindow _win;
        static InputField _target, _content;
        static Text _channelText;
        static int _channel = 1;
        static readonly List<ChatMessage> _log = new List<ChatMessage>();
        static bool _hooked;

        /// <summary>进游戏时订阅一次（窗口关着也记下消息）。</summary>
        public static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            ChatLogic.OnMessage += OnMessage;
            ChatLogic.OnHistory += OnHistory;
            // Errors that arrive before the window is first built have nowhere to show and are
            // dropped.
            ChatLogic.OnError += e => { if (_win != null) _win.Status = e; };
        }

        public static void Open()
        {
            Hook();
            if (_win == null)
            {
                _win = new HotWindow("ChatWindow", "聊天");
                var row = _win.HeadRow("Channel", "频道");
                _channelText = row.GetComponentInChildren<Text>();
                HotWindow.Button(row, "World", "世界", () => Switch(1));
                HotWindow.Button(row, "Zone", "区服", () => Switch(2));
                HotWindow.Button(row, "Whisper", "私聊", () => Switch(5));
                _target = HotWindow.Input(_win.HeadRow("To", "私聊对象（名字）："), "Target", true);
                row = _win.HeadRow("Say", "说：");
                _content = HotWindow.Input(row, "Content", true);
                HotWindow.Button(row, "Send", "发送", Send);
            }
            _win.Show();
            // Re-applying the remembered channel on every open fetches fresh history and redraws
            // the list.
            Switch(_channel);
        }

        static void Switch(int channel)
        {
            _channel = channel;
            _channelText.text = "频道：" + ChatLogic.ChannelName(channel);
            _win.Status = "";
            // Whisper (5) never requests history, so it shows only whispers received while hooked
            // and still within the log.
            if (channel != 5) ChatLogic.RequestHistory(channel);
            Refresh();
        }

        static void Send()
        {
            _win.Status = "";
            // The target name is sent only on the whisper channel; other channels get null.
            ChatLogic.SendMessage(_channel, _content.text, _channel == 5 ? _target.text : null);
            _content.text = "";
        }

        static void OnMessage(ChatMessage m)
        {
            _log.Add(m);
            // One entry is dropped per new message: with Keep 30, the 31st message removes the
            // oldest. OnHistory does not trim, so after a long history the log can stay above
            // Keep.
            if (_log.Count > Keep) _log.RemoveAt(0);
            if (_win != null && _win.IsOpen) Refresh();
            else if (m.channel == 5 && m.fromAccountId != NetSession.AccountId) HotUi.Toast(m.fromName + " 对你说：" + m.content);
        }

        static void OnHistory(int channel, List<ChatMessage> messages)
        {
            // The channel's old entries are removed before the history is inserted, so the same
            // messages are not shown twice.
            _log.RemoveAll(m => m.channel == channel);
            _log.InsertRange(0, messages);
            if (_win != null && _win.IsOpen) Refresh();
        }

        static void Refresh()
        {
            _win.ClearList();
            var mine = _log.FindAll(m => m.channel == _channel);
            // Only the newest Shown messages are drawn: with 20 in the channel, i runs from 8 to
            // 19, and the row names Msg8..Msg19 stay unique within the list.
            for (int i = System.Math.Max(0, mine.Count - Shown); i < mine.Count; i++)
            {
                ChatMessage m = mine[i];
                // Whispers show sender→receiver, because both sides of a conversation sit in the
                // same channel.
                string who = m.channel == 5 ? m.fromName + "→" + m.toName : m.fromName;
                _win.ListRow("Msg" + i, "[" + ChatLogic.ChannelName(m.channel) + "] " + who + "：" + m.content);
            }
        }
    }
}
