/*
 * Pairs a short ID with display text for one picker entry; the empty constructor leaves ID 0 and
 * Description null.
 */
namespace MyApp.Models
{
    public class PickerControlItem
    {
        public PickerControlItem()
        {
        }

        public PickerControlItem(short id, string description)
        {
            ID = id;
            Description = description;
        }

        public virtual short ID { get; set; }
        public virtual string Description { get; set; }
    }
}
