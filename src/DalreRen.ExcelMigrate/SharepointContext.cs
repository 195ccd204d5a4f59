/*
 * Records a Graph DriveItem's drive id, own id and web URL, which later serve as the parent
 * location.
 */
using Microsoft.Graph.Models;

namespace DalreRen.ExcelMigrate
{
    public record SharepointContext(string DriveId, string ParentId, string ParentWebUrl) 
    {
        public static SharepointContext FromDriveItem(DriveItem item) {
            return new SharepointContext(item.ParentReference.DriveId, item.Id, item.WebUrl);
        }
    }
}
