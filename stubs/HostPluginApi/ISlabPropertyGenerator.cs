// Stand-in for the host program's plug-in interface: the members the plug-in implements.
using System.Collections.Generic;
using System.Drawing;
using SlabsmithAPI;

namespace ServiceContracts
{
    public interface ISlabPropertyGenerator
    {
        Dictionary<string, dynamic> BuildSlabProperties(string sourceEncoding, SlabsmithDBDataContext slabsmithDatabase);

        bool Validate(Dictionary<string, dynamic> properties, out Dictionary<string, dynamic> validationErrors, SlabsmithDBDataContext slabsmithDatabase);

        string GetInventoryID();

        bool ImageFinished(Bitmap image, string inventoryID);

        bool ConfigurationAvailable { get; }

        void Configure(SlabsmithDBDataContext slabsmithDatabase);
    }
}
