namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Encapsulate validation error details
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ValidationError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        /// <param name="validationErrorType">Type of the validation error.</param>
        /// <param name="message">The message.</param>
        public ValidationError(ValidationErrorType validationErrorType, string message)
        {
            this.ErrorType = validationErrorType;
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        public ValidationError()
        {
        }

        /// <summary>
        /// Gets or sets the type of the error.
        /// </summary>
        /// <value>
        /// The type of the error.
        /// </value>
        [DataMember]
        public ValidationErrorType ErrorType { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [DataMember]
        public string Message { get; set; }
    }
}
