using Xunit;

public class StartTests {
	[Fact]
	public void BootShowsGameKindSelect() {
		Game.Boot();
		Assert.Contains("GameKindSelect", Game.ShownMenus());
		Assert.Contains("Choose your game", Game.Look());
	}
}
