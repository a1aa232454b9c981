/*
 * Extends WebView with an auto-height flag that defaults to true. It also gives two ways to
 * receive string data passed to InvokeAction: a multicast JavascriptAction event and a single
 * registered callback.
 */
using System;
using Xamarin.Forms;

namespace Lorvobex.Controls
{
    public class ExtWebView : WebView
    {
        public static readonly BindableProperty IsAutoHeightProperty =
            BindableProperty.Create(nameof(IsAutoHeight), typeof(bool), typeof(ExtWebView), true);


        public ExtWebView()
        {

        }

        public bool IsAutoHeight
        {
            get { return (bool)GetValue(IsAutoHeightProperty); }
            set { SetValue(IsAutoHeightProperty, value); }
        }

        public event EventHandler<string> JavascriptAction;

        /// <summary>
        /// Holds only one callback, so each call to RegisterAction replaces the one before it.
        /// </summary>
        Action<string> action;
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        /// <summary>
        /// Clears the registered callback only; handlers attached to JavascriptAction stay
        /// subscribed.
        /// </summary>
        public void Cleanup()
        {
            action = null;
        }

        /// <summary>
        /// Raises the event first and then runs the callback, so event handlers see the data first.
        /// With no subscribers and no callback, the call does nothing.
        /// </summary>
        public void InvokeAction(string data)
        {
            JavascriptAction?.Invoke(this, data);
            if (action == null)
                return;
            action(data);
        }
    }
}
