namespace EBooking
{
    using System;

    /// <summary>
    /// Quick filter interface.
    /// </summary>
    public interface IQuickFilterModel : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether [btn1 checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [btn1 checked]; otherwise, <c>false</c>.
        /// </value>
        bool Btn1Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the text of the BTN1.
        /// </summary>
        /// <value>
        /// The text of the BTN1.
        /// </value>
        string Btn1Text
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [btn2 checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [btn2 checked]; otherwise, <c>false</c>.
        /// </value>
        bool Btn2Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the text of the BTN2.
        /// </summary>
        /// <value>
        /// The text of the BTN2.
        /// </value>
        string Btn2Text
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [btn3 checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [btn3 checked]; otherwise, <c>false</c>.
        /// </value>
        bool Btn3Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the text of the BTN3.
        /// </summary>
        /// <value>
        /// The text of the BTN3.
        /// </value>
        string Btn3Text
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [btn4 checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [btn4 checked]; otherwise, <c>false</c>.
        /// </value>
        bool Btn4Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the text of the BTN4.
        /// </summary>
        /// <value>
        /// The text of the BTN4.
        /// </value>
        string Btn4Text
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [btn5 checked].
        /// </summary>
        /// <value>
        /// <c>true</c> if [btn5 checked]; otherwise, <c>false</c>.
        /// </value>
        bool Btn5Checked
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the text of the BTN5.
        /// </summary>
        /// <value>
        /// The text of the BTN5.
        /// </value>
        string Btn5Text
        {
            get;
        }

        /// <summary>
        /// Gets the text of the button dur1.
        /// </summary>
        /// <value>
        /// The text of the button dur1.
        /// </value>
        string BtnDur1Text
        {
            get;
        }

        /// <summary>
        /// Gets the text of the button dur2.
        /// </summary>
        /// <value>
        /// The text of the button dur2.
        /// </value>
        string BtnDur2Text
        {
            get;
        }

        /// <summary>
        /// Gets the text of the button dur3.
        /// </summary>
        /// <value>
        /// The text of the button dur3.
        /// </value>
        string BtnDur3Text
        {
            get;
        }

        /// <summary>
        /// Gets the text of the button dur4.
        /// </summary>
        /// <value>
        /// The text of the button dur4.
        /// </value>
        string BtnDur4Text
        {
            get;
        }

        /// <summary>
        /// Gets the text of the button dur5.
        /// </summary>
        /// <value>
        /// The text of the button dur5.
        /// </value>
        string BtnDur5Text
        {
            get;
        }
    }
}
