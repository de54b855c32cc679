using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using Serilog;

namespace AlteTia {
	/// <summary>
	/// Starts the camera service: AlteTia.exe port [--record zip | --playback zip]. It runs until Enter or the end of
	/// its input.
	/// </summary>
	internal static class Program {
		private static int Main(string[] args) {
			Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
			if (args.Length == 0 || !int.TryParse(args[0], out var port)) {
				Console.WriteLine("usage: AlteTia.exe <port> [--record <zip> | --playback <zip>]");
				return 1;
			}
			if (args.Length > 2 && args[1] == "--record") {
				CameraService.Record(args[2]);
			}
			if (args.Length > 2 && args[1] == "--playback") {
				CameraService.Playback(args[2]);
			}

			CameraService.ServiceID = Guid.NewGuid();
			CameraService.InitializeCanonControl();
			CameraService.LoadNetworkCameras();
			var address = new Uri($"net.tcp://localhost:{port}/AlteTia");
			var host = new ServiceHost(typeof(CameraService), address);
			host.AddServiceEndpoint(typeof(ICameraService), Binding(), "");
			host.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
			// Added to the description, as Mono's AddServiceEndpoint refuses a system endpoint.
			host.Description.Endpoints.Add(new UdpDiscoveryEndpoint());
			host.Open();
			Log.Information("AlteTia {ServiceID} listens on {Address}", CameraService.ServiceID, address);

			Console.ReadLine();
			CameraService.ShutdownCamera(true);
			CameraService.DestroyCanonControl();
			host.Close();
			return 0;
		}

		/// <summary>The binding of the service and of its connections to network cameras, sized for whole images.</summary>
		internal static NetTcpBinding Binding() {
			var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 64 * 1024 * 1024 };
			binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
			return binding;
		}
	}
}
