// Stand-in of GroupDocs.Conversion's License for building and running the BrasaRio client without the
// vendor's library. A licence is the vendor's signed file and the stand-in holds no key to verify one, so
// every licence is refused and the converter stays unlicensed.
using System;
using System.IO;

namespace GroupDocs.Conversion
{
    public class License
    {
        public void SetLicense(Stream licenseStream)
        {
            if (licenseStream == null)
                throw new ArgumentNullException(nameof(licenseStream));

            throw new InvalidOperationException("The licence could not be verified; the converter stays unlicensed.");
        }
    }
}
