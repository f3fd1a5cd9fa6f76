/*
 * A plain key and string value pair with no change notification.
 */
namespace TSBackground.Common
{
    public class ObservableTSVar
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
