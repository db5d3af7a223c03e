namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	/// <summary>
	/// Not itself an IScript, though its IPulse part is one.
	/// </summary>
	public
	interface ISmuIvPulseScript {

		ISmuIPulseScript IPulse { get; }
		ISmuVPulseScript VPulse { get; }

	}

}
