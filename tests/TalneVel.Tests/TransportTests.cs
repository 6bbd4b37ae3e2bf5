/*
 * Checks that the scheduler's server handler reports an error when a connection to a closed
 * loopback port is refused.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class TransportTests
{
	[Fact]
	public void TheSocketTransportAnswersARefusedConnectionWithAnError()
	{
		// A free port is bound and then released at once, so that nothing is listening when the
		// job connects.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		ChannelBase job = AdScheduler.CreateServerHandler();
		job.Start("http://127.0.0.1:" + port + "/content", AdSession.RequestMethod.GET, null, null);
		// Waits up to 20 seconds for the job to finish.
		Assert.True(SpinWait.SpinUntil(job.IsDone, 20000));
		Assert.True(job.HasError());
	}
}
