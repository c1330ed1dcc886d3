/*
 * Checks that the sound, scroll and damage-marker settings written by SaveConfig come back
 * unchanged from the next LoadConfig, and that the manager instance stays the static one.
 */
using Xunit;

public class GlobalDataTests : Game {
	[Fact]
	public void ASavedConfigLoadsWithItsValues() {
		GlobalData data = Manager<GlobalData>.Instance;
		data.LoadConfig();
		data.Config.SfxVol = -20f;
		data.Config.MusicVol = -80f;
		data.Config.ScrollSpeed = 2.5f;
		data.Config.ShowDamageMarkers = false;
		data.SaveConfig();

		data.LoadConfig();

		Assert.Equal(-20f, data.Config.SfxVol);
		Assert.Equal(-80f, data.Config.MusicVol);
		Assert.Equal(2.5f, data.Config.ScrollSpeed);
		Assert.False(data.Config.ShowDamageMarkers);
		Assert.Same(data, GlobalData.Instance);
	}
}
