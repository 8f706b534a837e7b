/*
 * Declares font-file transfer operations keyed by a Hashtable user context, returning a string, a
 * Hashtable or raw bytes.
 */
using System.Collections;

namespace ServerContext
{
    public interface IDDBinaryService
    {
        string pushFontFiles(Hashtable userContext);


        Hashtable pullFontFiles(Hashtable userContext);


        byte[] fetchAssignedAssets(Hashtable userContext);

    }
}
