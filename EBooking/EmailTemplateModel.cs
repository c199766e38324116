/*
 * Holds a template list and a selection for data binding, and raises change notifications when
 * either is assigned.
 */
namespace EBooking
{
    using System.ComponentModel;
    using System.Linq;

    public class EmailTemplateModel : INotifyPropertyChanged
    {
        private EmailTemplate selectedTemplate;

        private EmailTemplate[] templates;

        public event PropertyChangedEventHandler PropertyChanged;

        [Bindable(true)]
        public EmailTemplate SelectedTemplate
        {
            get
            {
                // With nothing chosen yet, the first template stands in as the selection without
                // being stored. It is null when the list is null or empty.
                return selectedTemplate ?? (Templates == null || Templates.Length == 0 ? null : Templates.First());
            }

            set
            {
                // Null assignments are ignored, so once a template has been chosen the selection
                // cannot be cleared through this setter.
                if (value != null)
                {
                    this.selectedTemplate = value;
                    this.onPropertyChanged("SelectedTemplate");
                }
            }
        }

        [Bindable(true)]
        public EmailTemplate[] Templates
        {
            get { return this.templates; }

            set
            {
                // Replacing the list leaves an explicit selection in place even if it is not among
                // the new templates.
                this.templates = value;

                onPropertyChanged("Templates");
            }
        }

        private void onPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
