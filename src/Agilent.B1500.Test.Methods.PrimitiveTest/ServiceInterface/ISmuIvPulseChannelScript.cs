namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface {
	public
	interface ISmuIvPulseChannelScript {

		/// <summary>
		/// IPulse's type is not an IScript, unlike ISmuIvPulseScript.IPulse.
		/// </summary>
		ISmuIPulseChannelScript IPulse { get; }
		ISmuVPulseChannelScript VPulse { get; }

	}

}
