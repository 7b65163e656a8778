/*
 * Checks the typed messenger: a listener for an int message receives its broadcasts, a listener or
 * broadcast with another signature under the same name throws, and REQUIRE_LISTENER throws when
 * nobody listens.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MessengerTests {
	[Fact]
	public void BroadcastReachesListenerAndSignatureIsChecked() {
		int got = 0;
		Callback<int> listener = v => got = v;
		Messenger<int>.AddListener("testMassChanged", listener);
		Messenger<int>.Broadcast("testMassChanged", 42);
		Assert.Equal(42, got);
		Assert.Throws<MessengerInternal.ListenerException>(() => Messenger.AddListener("testMassChanged", () => { }));
		Assert.Throws<MessengerInternal.BroadcastException>(() => Messenger<string>.Broadcast("testMassChanged", "x"));
		Messenger<int>.RemoveListener("testMassChanged", listener);
		Messenger.Broadcast("nobodyListens");
		Assert.Throws<MessengerInternal.BroadcastException>(() => Messenger.Broadcast("nobodyListens", MessengerMode.REQUIRE_LISTENER));
	}
}
