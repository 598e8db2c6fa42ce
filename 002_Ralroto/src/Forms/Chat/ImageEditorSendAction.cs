/*
 * Pairs a caption with a callback that takes an image and reports send success; both are fixed at
 * construction and cannot change.
 */
using System;
using System.Drawing;

namespace ralroto.Forms.Chat
{
    /// <summary>
    /// 画像編集画面の送信アクションです。
    /// Text は説明テキスト、Send は画像を受け取り送信結果を返します。
    /// </summary>
    internal sealed class ImageEditorSendAction
    {
        public ImageEditorSendAction(string text, Func<Image, bool> send)
        {
            // Null text becomes empty, so Text is never null; a null send callback instead fails
            // immediately.
            Text = text ?? "";
            Send = send ?? throw new ArgumentNullException(nameof(send));
        }

        public string Text { get; }
        public Func<Image, bool> Send { get; }
    }
}
