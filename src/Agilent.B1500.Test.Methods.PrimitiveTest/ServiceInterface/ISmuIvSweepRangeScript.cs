namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	/// <summary>
	/// Not an IScript itself; its ISweep part declares no IScript base either.
	/// </summary>
	public
	interface ISmuIvSweepRangeScript {

		ISmuISweepRangeScript ISweep { get; }
		ISmuVSweepRangeScript VSweep { get; }

	}

}
