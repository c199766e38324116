using cz.valvivex.com;
using cz.valvivex.com.EBooking;

using EBooking;
using EbookingContract;
using MSQL;

namespace EBookingServer
{
    using System.Runtime.CompilerServices;



    using Npgsql;

    public partial class DataManagerServerRaw
    {
        #region Methods

        /// <summary>
        /// Sets the print template.
        /// </summary>
        /// <param name="template">
        /// The template.
        /// </param>
        /// <param name="setTemplate">
        /// The set template.
        /// </param>
        /// <param name="setFavourites">
        /// The set favourites.
        /// </param>
        public void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites)
        {
            if (setTemplate)
            {
                string[] colnames = PrintTemplate.GetTableDescription();
                object[] columnValues = template.CreateDbRecord();
                this.con.Set("print_templates", colnames, columnValues);
            }

            if (setFavourites)
            {
                this.SetPrintTemplateFavourite(template);
            }
        }

        #endregion


    }
}
