/*
 * Shows the online booking connection settings that the parent already holds, and lets the user
 * choose an environment and enter a client id and secret only while the connection is not yet
 * implemented. On load, the stored info fills the radio buttons and text boxes. setAccessibility
 * then either unlocks the inputs or shows them read-only, and it picks which close button answers
 * Escape. Saving parses the id and secret as GUIDs and passes them with the environment to the
 * parent. It then closes the hosting window; on any failure it shows a message and the dialog
 * stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using cz.valvivex.com.EBooking;
using CxControls;
using EbookingContract.ClickDoc;

namespace EBooking.Forms
{
    /// <summary>
    /// Aktivace ClickDoc
    /// </summary>
    public partial class ClickDocActivation : System.Windows.Controls.UserControl
    {
        bool modified;
        /// <summary>
        /// The same object receives the activation call and, through dataManager, supplies the
        /// current connection info.
        /// </summary>
        IImplementationFormModelDataManager parent;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent">Formulář.</param>
        public ClickDocActivation(IImplementationFormModelDataManager parent)
        {
            InitializeComponent();

            this.DataContext = this;
            this.parent = parent;
        }

        /// <summary>
        /// IClickDocDataManager
        /// </summary>
        private IClickDocDataManager dataManager
        {
            get
            {
                // This compiles without a cast because the parent's interface converts to
                // IClickDocDataManager, so both names reach one object.
                return this.parent;
            }
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            closeForm();
        }

        private void closeForm()
        {
            // When the hosting window is not ready, closing does nothing.
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd("", null);
            }
        }

        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Production is the fallback when neither radio button is checked, for example
                // when the stored environment matched neither case on load.
                ClickDocEnvironment enviroment = ClickDocEnvironment.PRODUCTION;

                if (envAcceptance.IsChecked == true)
                {
                    enviroment = ClickDocEnvironment.ACCEPTANCE;
                }
                if (envProduction.IsChecked == true)
                {
                    enviroment = ClickDocEnvironment.PRODUCTION;
                }
                // new Guid throws FormatException on text that is not in GUID form, and a null
                // Value throws on ToString; either way the catch below skips activation.
                Guid clientid = new Guid(clientIdTb.Value.ToString());
                Guid clientsecret = new Guid(clientSecretTb.Value.ToString());

                // Runs only after both values parse, and the form closes only if this call returns
                // without throwing.
                parent.ClickDocActivation(enviroment, clientid, clientsecret);
                
                closeForm();
            }
            catch (Exception ex)
            {
                // The dialog stays open so the user can correct the values and save again.
                MessageBox.Show(ex.Message, "Upozornění", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void setAccessibility(bool activationEnabled)
        {
            lblEnviroment.IsEnabled = activationEnabled;
            envProduction.IsEnabled = activationEnabled;
            envAcceptance.IsEnabled = activationEnabled;
            clientIdTb.IsEnabled = activationEnabled;
            clientSecretTb.IsEnabled = activationEnabled;

            installationIdTb.IsEnabled = false;

            // Only one close button is the cancel button at a time: the footer button while
            // editing, or the header X once the form is read-only and Save is hidden.
            Xbutton.IsCancel = activationEnabled ? false : true;

            closeBt.IsCancel = activationEnabled ? true : false;

            saveBt.Visibility = activationEnabled ? Visibility.Visible : Visibility.Collapsed;

            if (activationEnabled)
            {
                clientIdTb.Focus();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ClickDocInfo clickDocInfo = dataManager.GetClickDocInfo();
            switch (clickDocInfo.Environment)
            {
                case ClickDocEnvironment.ACCEPTANCE:
                    envAcceptance.IsChecked = true;
                    break;
                case ClickDocEnvironment.PRODUCTION:
                    envProduction.IsChecked = true;
                    break;
            }
            clientIdTb.Value = clickDocInfo.Client_id;
            clientSecretTb.Value = clickDocInfo.Client_secrect;
            installationIdTb.Value = clickDocInfo.Installation_id;

            // An already implemented connection is shown read-only; inputs are editable only when
            // the stored info reports it is not implemented.
            setAccessibility(!clickDocInfo.IsImplemented());
        }
    }
}
