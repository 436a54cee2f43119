namespace Imps.Base.Sipc
{
    /// <summary>
    /// The well-known Sipc methodes names.
    /// </summary>
    public sealed class SipcMethodName
    {
        /// <summary>
        /// Represents Sipc ACK method name.
        /// </summary>
        public const string Ack = "A";

        /// <summary>
        /// Represents Sipc BYE method name.
        /// </summary>
        public const string Bye = "B";

        /// <summary>
        /// Represnets Sipc BENOTIFY method name.
        /// </summary>
        public const string Benotify = "BN";

        /// <summary>
        /// Represents Sipc CANCEL method name.
        /// </summary>
        public const string Cancel = "C";

        /// <summary>
        /// Represents Sipc INFO method name.
        /// </summary>
        public const string Info = "IN";

        /// <summary>
        /// Represents Sipc INVITE method name.
        /// </summary>
        public const string Invite = "I";

        /// <summary>
        /// Represents Sipc MESSAGE method name.
        /// </summary>
        public const string Message = "M";

        /// <summary>
        /// Represents Sipc NOTIFY method name.
        /// </summary>
        public const string Notify = "N";

        /// <summary>
        /// Represents Sipc NEGOTIATE method name.
        /// </summary>
        public const string Negotiate = "NEG";

        /// <summary>
        /// Represents Sipc OPTIONS method name.
        /// </summary>
        public const string Options = "O";

        /// <summary>
        /// Represents Sipc REGISTER method name.
        /// </summary>
        public const string Register = "R";

        /// <summary>
        /// Represents Sipc REFER method name.
        /// </summary>
        public const string Refer = "REF";

        /// <summary>
        /// Represents Sipc SERVICE method name.
        /// </summary>
        public const string Service = "S";

        /// <summary>
        /// Represents Sipc SUBCRIBE method.
        /// </summary>
        public const string Subscribe = "SUB";
    }
}
