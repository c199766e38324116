/*
 * Specialises CxTextBox into a field whose values come from a predefined list. It sets the default
 * picker to "IoPicker_Enum", clears the default Enum list, and redeclares Enum and IsEnumOnly so
 * they appear in the designer's Io category.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace CxControls
{
    public class CxListBox : CxTextBox
    {
        static CxListBox()
        {
            // These metadata overrides change defaults for this type only, so a CxListBox starts
            // with no value list until one is assigned.
            CxTextBox.PickerProperty.OverrideMetadata(typeof(CxListBox), new FrameworkPropertyMetadata("IoPicker_Enum"));
            CxTextBox.EnumProperty.OverrideMetadata(typeof(CxListBox), new FrameworkPropertyMetadata(null));
            CxTextBox.IsEnumOnlyProperty.OverrideMetadata(typeof(CxListBox), new FrameworkPropertyMetadata(null));

        }

        #region výčet hodnot Enum

        /// <summary>
        /// výčet hodnot nahrazující aktuální typ
        /// </summary>
        [Category("Io")]
        public new IoEnumList Enum
        {
            get { return base.Enum; }
            set { base.Enum = value; }

        }

        #endregion 

        #region IsEnumOnly - příznak, že obsah je jen z enumerátoru povolená hodnota

        /// <summary>
        /// příznak, že obsah je jen z enumerátoru povolená hodnota
        /// </summary>
        [Category("Io")]
        public new bool IsEnumOnly
        {
            get { return base.IsEnumOnly; }
            set { base.IsEnumOnly = value; }
        }

        #endregion

        #region Picker - zobrazovač typu enumerátor

        /// <summary>
        /// zobrazovač typu enumerátor - definuje, jaký pickr bude použit pro zobrazení listu hodnot enumerátoru
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public object Picker
        {
            get { return base.Picker; }
            private set { base.Picker = value; }
        }

        #endregion


    }
}
