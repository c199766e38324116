/*
 * Wraps one avatar definition as an item of a selectable list: it carries the avatar's string,
 * type, user id, display image and name, and reports whether it is the parent's current selection.
 * Selecting goes through a command that sets the parent's SelectedAvatar. Every wrapper attached
 * to that parent relays the resulting notice as IsSelected, so each list item can refresh its
 * highlight.
 */
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EBooking
{
    public class AvatarWrapper : INotifyPropertyChanged
    {
        private AvatarDef avatarDef;
        private IAvatarModelParent parent;
        private BitmapImage _avatarImage;
        private string _avatarString;
        private Guid _id;
        private ICommand _selectedCmd;
        private AvatarType _type;
        private string _userid;

        public AvatarWrapper(IAvatarModelParent parent, AvatarDef avatarDef)
            : this(parent)
        {
            SetAvatarDef(avatarDef);
        }

        /// <summary>
        /// Leaves the parent null, so the select command does nothing and IsSelected is always
        /// false.
        /// </summary>
        public AvatarWrapper(AvatarDef avatarDef)
        {
            SetAvatarDef(avatarDef);
        }

        /// <summary>
        /// Requires a non-null parent, since its PropertyChanged is subscribed to at once.
        /// </summary>
        public AvatarWrapper(IAvatarModelParent parent)
        {
            this.parent = parent;
            parent.PropertyChanged += delegate (object s, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "SelectedAvatar")
                {
                    OnPropertyChanged("IsSelected");
                }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [System.ComponentModel.Bindable(true)]
        public BitmapImage AvatarImage
        {
            get
            {
                return _avatarImage;
            }

            // This and the other plain setters raise no change notification, so a binding sees a
            // new value only if it is set before the binding reads it.
            set
            {
                _avatarImage = value;
            }
        }

        public string AvatarString
        {
            get
            {
                return _avatarString;
            }
            set
            {
                _avatarString = value;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public ICommand ImageSelectedCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _selectedCmd ?? (
                    _selectedCmd = new CommandHandler(
                        () =>
                        {
                            if (parent != null)
                            {
                                parent.SelectedAvatar = this;
                            }
                        }, true
                        ));
            }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsSelected
        {
            get
            {
                bool result = false;
                if (parent != null)
                {
                    // Compares by reference, so an equal but separate wrapper is not selected.
                    if (parent.SelectedAvatar == this)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        public AvatarType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public string UserID
        {
            get
            {
                return _userid;
            }
            set
            {
                _userid = value;
            }
        }

        [System.ComponentModel.Bindable(true)]
        public string UserName
        {
            get;
            set;
        }

        public AvatarDef GetAvatarDef()
        {
            // Builds a new definition from the current fields rather than returning the one passed
            // in, so values assigned through the setters after construction are included.
            return new AvatarDef
            {
                AvatarString = _avatarString,
                Type = _type,
                UserID = _userid
            };
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Copies the definition's fields; the image is not set here and has to be assigned through
        /// AvatarImage.
        /// </summary>
        private void SetAvatarDef(AvatarDef avatarDef)
        {
            this.avatarDef = avatarDef;
            _avatarString = avatarDef.AvatarString;
            _type = avatarDef.Type;
            _userid = avatarDef.UserID;
        }
    }
}
