/*
 * Re-raises a double-click on the slider's thumb as the slider's own ThumbDoubleClick event, with
 * the slider as sender.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace OPlanner
{
    // A slider that tells when its thumb is double-clicked
    public class CustomSlider : Slider
    {
        public event MouseButtonEventHandler ThumbDoubleClick;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The thumb only exists once the template is applied; without a PART_Track Track the
            // event is never raised.
            Track track = this.GetTemplateChild("PART_Track") as Track;
            if (track != null && track.Thumb != null)
                track.Thumb.MouseDoubleClick += new MouseButtonEventHandler(ThumbMouseDoubleClick);
        }

        private void ThumbMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ThumbDoubleClick != null)
                ThumbDoubleClick(this, e);
        }
    }
}
