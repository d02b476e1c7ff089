// What the camera view decodes reaches the camera page's handler, which hands it to the page below.
using Xunit;

namespace MelvaRix.Tests
{
    public class CameraTests
    {
        [Fact]
        public void Camera_ScanReachesTheRegisterWithReaderList()
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap AssetList", "=== Asset List (");
            host.Do("tap Reader", "=== Register with Reader (");
            host.Do("tap Option3", "=== Camera (");
            host.Do("camera TRK-CAM-1", "Toast: Success!");
            host.Do("back", "row 0: TRK-CAM-1 | New Asset");
        }
    }
}
