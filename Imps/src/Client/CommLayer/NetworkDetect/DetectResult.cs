/*
 * Holds one outcome of a network detection step: a DetectStatus plus a text description, both
 * fixed at construction and read-only afterwards.
 */
using System;

namespace Imps.Client.CommLayer.NetworkDetect
{
    public class DetectResult
    {
        /// <summary>
        /// Defaults to Passed with an empty description.
        /// </summary>
        public DetectResult()
            : this(DetectStatus.Passed, String.Empty)
        {
        }

        public DetectResult(DetectStatus status, string description)
        {
            _status = status;
            _description = description;
        }

        public DetectStatus Status
        {
            get
            {
                return _status;
            }
        }

        public string Desscription
        {
            get
            {
                return _description;
            }
        }

        DetectStatus _status = DetectStatus.Passed;
        string _description = String.Empty;
    }
}
