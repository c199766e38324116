/*
 * Binds a row of range buttons, tagged "1", "5", "7", "14" and "31", to the parent's
 * DisplayRangeEx. SelectorSwitchModel maps the range to a tag and back, and hands out one cached
 * item model per tag. Each item listens to the switch model, so a change of the parent's
 * DisplayRangeEx is re-raised as SelectedButtonTag and then as IsSelected on every item. A click
 * goes through SetSelectedValue, which sets the parent's range and starts that same chain. Both
 * classes subscribe to their parent in the constructor and unsubscribe only in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EBooking
{
    public class SelectorSwitchItemModel : INotifyPropertyChanged, IDisposable
    {
        private ISelectorSwitchItemModelParent parent;
        private string tag;
        private readonly PropertyChangedEventHandler propertyChangedHandler;

        public SelectorSwitchItemModel(ISelectorSwitchItemModelParent parent, string tag)
        {
            this.tag = tag;
            this.parent = parent;
            // The handler is kept in a field so Dispose can remove the same delegate instance it
            // added.
            this.propertyChangedHandler = (sender, e) =>
            {
                if (e.PropertyName == "SelectedButtonTag" && PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            };
            this.parent.PropertyChanged += propertyChangedHandler;

        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get
            {
                // Compares against the parent's current tag each time it is read; tag must not be
                // null, since Equals is called on it.
                return tag.Equals(this.parent.SelectedButtonTag);
            }
        }
        public string Tag
        {
            get
            {
                return this.tag;
            }
        }

        /// <summary>
        /// Does not change IsSelected itself; the item updates only when the parent raises
        /// SelectedButtonTag after the range changes.
        /// </summary>
        public void ButtonClick()
        {
            parent.SetSelectedValue(this.tag);
        }

        public void Dispose()
        {
            parent.PropertyChanged -= propertyChangedHandler;
        }
    }

    public class SelectorSwitchModel : ISelectorSwitchItemModelParent, INotifyPropertyChanged, IDisposable
    {
        private ISelectorSwitchModelParent parent;
        private readonly PropertyChangedEventHandler propertyChangedHandler;

        private IDictionary<string, SelectorSwitchItemModel> selectorButtonModels = new Dictionary<string, SelectorSwitchItemModel>();

        public SelectorSwitchModel(ISelectorSwitchModelParent parent)
        {
            this.parent = parent;
            this.propertyChangedHandler = (sender, e) =>
            {
                if (e.PropertyName == "DisplayRangeEx" && PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedButtonTag"));
                }
            };
            this.parent.PropertyChanged += propertyChangedHandler;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tags are the day counts of the ranges, with Month always "31" whatever its length. A
        /// range with no mapping throws ArgumentException.
        /// </summary>
        public string SelectedButtonTag
        {
            get
            {
                switch (parent.DisplayRangeEx)
                {
                    case DisplayRangeTypeEx.Day:
                        return "1";
                    case DisplayRangeTypeEx.WorkWeek:
                        return "5";
                    case DisplayRangeTypeEx.Week:
                        return "7";
                    case DisplayRangeTypeEx.TwoWeeks:
                        return "14";
                    case DisplayRangeTypeEx.Month:
                        return "31";
                    default:
                        throw new ArgumentException("default case", "DisplayRangeEx");
                }
            }
        }

        /// <summary>
        /// Repeated calls for the same tag return the same instance, so each tag has exactly one
        /// item subscribed to this model.
        /// </summary>
        public SelectorSwitchItemModel GetModelForButton(string tag)
        {
            SelectorSwitchItemModel model;
            if (!selectorButtonModels.TryGetValue(tag, out model))
            {
                model = new SelectorSwitchItemModel(this, tag);
                selectorButtonModels.Add(model.Tag, model);
            }
            return model;
        }

        /// <summary>
        /// Unknown tags fall through the switch and leave the range unchanged.
        /// </summary>
        public void SetSelectedValue(string tag)
        {
            switch (tag)
            {
                case "1":
                    parent.DisplayRangeEx = DisplayRangeTypeEx.Day;
                    break;
                case "5":
                    parent.DisplayRangeEx = DisplayRangeTypeEx.WorkWeek;
                    break;
                case "7":
                    parent.DisplayRangeEx = DisplayRangeTypeEx.Week;
                    break;
                case "14":
                    parent.DisplayRangeEx = DisplayRangeTypeEx.TwoWeeks;
                    break;
                case "31":
                    parent.DisplayRangeEx = DisplayRangeTypeEx.Month;
                    break;
            }
        }

        /// <summary>
        /// Removes only this model's handler from its parent; item models keep their own
        /// subscriptions until they are disposed.
        /// </summary>
        public void Dispose()
        {
            this.parent.PropertyChanged -= this.propertyChangedHandler;
        }
    }
}
