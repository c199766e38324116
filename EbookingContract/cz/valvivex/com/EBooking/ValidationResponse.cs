namespace cz.valvivex.com.EBooking
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Encapsulate response about validation integrity database
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ValidationResponse
    {
        /// <summary>
        /// The errors
        /// </summary>
        private List<ValidationError> errors;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationResponse"/> class.
        /// </summary>
        public ValidationResponse()
        {
            this.errors = new List<ValidationError>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationResponse"/> class.
        /// </summary>
        /// <param name="isvalid">if set to <c>true</c> [isvalid].</param>
        public ValidationResponse(bool isvalid)
            : this()
        {
            this.IsValid = isvalid;
        }

        /// <summary>
        /// Gets or sets the errors.
        /// </summary>
        /// <value>
        /// The errors.
        /// </value>
        [DataMember]
        public ValidationError[] Errors
        {
            get { return this.errors.ToArray(); }
            set { this.errors = new List<ValidationError>(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsValid { get; set; }

        /// <summary>
        /// Adds the error.
        /// </summary>
        /// <param name="err">The error.</param>
        public void AddError(ValidationError err)
        {
            this.errors.Add(err);
            this.IsValid = false;
        }

        /// <summary>
        /// Clears the errors.
        /// </summary>
        public void ClearErrors()
        {
            this.errors.Clear();
        }
    }
}
