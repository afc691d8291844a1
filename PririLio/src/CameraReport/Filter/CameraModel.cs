/*
 * Plain data holder pairing a camera's Guid with its display name, both settable after
 * parameterless construction.
 */
namespace PririLio.CameraReport.Filter
{
    using Genetec.Sdk.Entities.Utilities;
    using System;

    public class CameraModel
    {
        public CameraModel()
        {
        }

        public Guid CameraGuid
        {
            get;
            set;
        }

        public string CameraName
        {
            get;
            set;
        }
    }
}
