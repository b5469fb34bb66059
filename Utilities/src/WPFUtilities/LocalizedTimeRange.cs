/*
 * Pairs a display string with a DateSpan value and an enabled flag. ToString returns the display
 * string, so a list control that shows the object without a template shows that text.
 */
namespace WPFUtilities
{
    public class LocalizedTimeRange
    {
        private string content;
        private DateSpan value;
        private bool isEnabled;

        public string Content
        {
            get { return content; }
            set
            {
                this.content = value;
            }
        }

        public DateSpan Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                this.isEnabled = value;
            }
        }

        public LocalizedTimeRange(string content, DateSpan value)
        {
            this.Content = content;
            this.Value = value;
            // Every new instance starts enabled; only the setter can turn it off.
            this.IsEnabled = true;
        }

        public override string ToString()
        {
            return Content;
        }
    }
}
