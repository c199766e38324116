/*
 * Presents one patient contact (a typed value such as a phone number or email) as a bindable list
 * item whose action buttons appear only while it is the parent's hover item. The hover state lives
 * on the shared parent, not on the item. SetMouseHoverItemModel and ClearMouseHoverItemModel write
 * that state, and a handler attached to the parent re-raises the item's visibility, width and
 * tooltip properties when the parent reports MouseHoverItemModel changed. Copy, SentEmail and
 * SentSms act on the raw Value. Dispose detaches the handler from the parent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class ActivePatientContactsItemModel : INotifyPropertyChanged, IDisposable
    {
        private IActivePatientContactsItemModelParent parent;
        /// <summary>
        /// Kept in a field so Dispose can remove exactly the same delegate; an inline lambda could
        /// not be unsubscribed, and the parent would keep holding every item.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;

        public ActivePatientContactsItemModel(IActivePatientContactsItemModelParent parent)
        {
            propertyChangedHandler = (sender, prop) =>
                {
                    // Only the hover change matters here: each listed property reads
                    // parent.MouseHoverItemModel, so bindings must re-read them whenever any item
                    // gains or loses hover.
                    if (prop.PropertyName == "MouseHoverItemModel")
                    {
                        this.OnPropertyChanged("CopyBtVisibility");
                        this.OnPropertyChanged("SmsBtVisibility");
                        this.OnPropertyChanged("EmailBtVisibility");
                        this.OnPropertyChanged("LabelMaxWidth");
                        this.OnPropertyChanged("LabelToolTip");
                    }
                };
            parent.PropertyChanged += this.propertyChangedHandler;
            this.parent = parent;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public Visibility CopyBtVisibility
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;

                // Reference comparison: only the parent's current hover item shows its buttons,
                // and with a null hover item none do.
                if (this.parent.MouseHoverItemModel == this)
                    visibility = Visibility.Visible;

                return visibility;
            }
        }

        public Visibility EmailBtVisibility
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;

                if (this.parent.MouseHoverItemModel == this)
                {
                    if (this.Type == ContactType.PersonalEmail || this.Type == ContactType.WorkEmail)
                        visibility = Visibility.Visible;
                }
                
                return visibility;
            }
        }

        public string Label
        {
            get
            {
                string label = this.Value;
                if (this.Type == ContactType.WorkMobile
                    || this.Type == ContactType.WorkPhone
                    || this.Type == ContactType.PersonalMobile
                    || this.Type == ContactType.HomePhone)
                {
                    // A nine-character number after trimming is grouped in threes, e.g.
                    // "123456789" becomes "123 456 789"; other lengths keep the untrimmed Value.
                    if (this.Value.Trim().Length == 9)
                    {
                        label = String.Format(
                            "{0} {1} {2}",
                            this.Value.Trim().Substring(0, 3),
                            this.Value.Trim().Substring(3, 3),
                            this.Value.Trim().Substring(6, 3));
                    }
                }

                // Cut to 22 characters plus "...", so a truncated label is 25 long; LabelToolTip
                // treats a length over 22 as meaning the label was truncated.
                if (label.Length > 22)
                {
                    label = string.Format("{0}...", label.Substring(0, 22));
                }

                return label;
            }
        }

        public long LabelMaxWidth
        {
            get
            {
                var maxwidth = 1000L;
                // Either button showing caps the label at 110, otherwise it is capped at 1000.
                if (this.CopyBtVisibility == Visibility.Visible || this.EmailBtVisibility == Visibility.Visible)
                    return 110;

                return maxwidth;
            }
        }

        public string LabelToolTip
        {
            get
            {
                string tooltip = null;

                // && binds tighter than ||, so the full Value is the tooltip when the label is
                // over 18 while a button is visible, or over 22 in any case; otherwise null gives
                // no tooltip.
                if (this.Label.Length > 18 && (this.CopyBtVisibility == Visibility.Visible || this.EmailBtVisibility == Visibility.Visible) || this.Label.Length > 22)
                    return this.Value;

                return tooltip;
            }
        }

        public Visibility SmsBtVisibility
        {
            get
            {
                Visibility visibility = Visibility.Collapsed;

                if (this.parent.MouseHoverItemModel == this)
                {
                    if (this.Type == ContactType.PersonalMobile ||
                        this.Type == ContactType.HomePhone ||
                        this.Type == ContactType.WorkMobile ||
                        this.Type == ContactType.WorkPhone)
                        visibility = Visibility.Visible;
                }
                
                return visibility;
            }
        }

        public ContactType Type { get; set; }

        public string Value { get; set; }

        public void ClearMouseHoverItemModel()
        {
            this.parent.MouseHoverItemModel = null;
        }

        public void Copy()
        {
            Clipboard.SetText(this.Value);
        }

        public void SentEmail()
        {
            this.parent.SendEmail(this.Value);
        }

        public void SentSms()
        {
            this.parent.SendSms(this.Value);
        }

        public void SetMouseHoverItemModel()
        {
            this.parent.MouseHoverItemModel = this;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            if (this.parent != null)
                this.parent.PropertyChanged -= this.propertyChangedHandler;
        }
    }
}
