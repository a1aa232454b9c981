using System;
using Xamarin.Forms;

namespace QuabeDex.Controls
{
    /// <summary>
    /// Holds one view that a two-finger pinch zooms in and out, around the point the pinch started
    /// from, between its own size and four times that.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        private const double MaxScale = 4;

        private double _StartScale = 1;

        public PinchToZoomContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    _StartScale = Content.Scale;
                    // ScaleOrigin is given as a fraction of the content's size.
                    Content.AnchorX = e.ScaleOrigin.X;
                    Content.AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:
                    // e.Scale is the change since the last update, so it multiplies in.
                    Content.Scale = Math.Min(MaxScale, Math.Max(1, Content.Scale * e.Scale));
                    break;
                case GestureStatus.Canceled:
                    Content.Scale = _StartScale;
                    break;
            }
        }
    }
}
