/*
 * Checks device-name lookups in DeviceProperty, including the unknown fallback, and
 * DeviceManager's device list read from the common application data profile. The second test
 * writes a two-device profile, checks the order and fields of the parsed DevicesInfo entries, then
 * deletes the file and expects an empty list. The finally block deletes it again, so a failed
 * assertion leaves no profile behind for later tests.
 */
using System.Collections;
using System.IO;
using Hardware;
using MellaRa;
using ObtaLio;
using Xunit;

namespace Hardware.Tests
{
	public class CatalogueTests
	{
		[Fact]
		public void DeviceNamesMapToTheirTypes()
		{
			Assert.Equal(DeviceType.device_37dlp, DeviceProperty.GetDeviceType("37DL PLUS"));
			Assert.Equal("37DL PLUS", DeviceProperty.GetDeviceName(DeviceType.device_37dlp));
			Assert.Equal(DeviceType.device_unknown, DeviceProperty.GetDeviceType("NO SUCH GAGE"));
			Assert.True(DeviceProperty.IsThicknessGage(DeviceType.device_37dlp));
			Assert.True(DeviceProperty.IsEpoch4FlawDetector(DeviceType.device_epoch4));
		}

		[Fact]
		public void ConfiguredDevicesComeFromTheDefaultProfile()
		{
			string strProfile = FileUtility.GetCommonApplicationDataFile();
			try
			{
				File.WriteAllText(strProfile, "<Profile><Devices>"
					+ "<Device><Name>37DL PLUS</Name><Communication>COM1:</Communication></Device>"
					+ "<Device><Name>EPOCH XT</Name><Communication>ASYNC</Communication></Device>"
					+ "</Devices></Profile>");
				ArrayList arDevices = new DeviceManager().GetConfiguredDeviceList();
				Assert.Equal(2, arDevices.Count);
				DevicesInfo first = (DevicesInfo)arDevices[0];
				Assert.Equal(DeviceType.device_37dlp, first.eDeviceType);
				Assert.Equal("COM1:", first.strComm);
				Assert.Equal(DeviceType.device_epochxt, ((DevicesInfo)arDevices[1]).eDeviceType);

				// With the profile gone, the list must come back empty rather than throw.
				File.Delete(strProfile);
				Assert.Empty(new DeviceManager().GetConfiguredDeviceList());
			}
			finally
			{
				File.Delete(strProfile);
			}
		}
	}
}
