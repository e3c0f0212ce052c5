/*
 * Contract for work items that can be started and stopped.
 */
namespace Cloud.DownEngine.op
{
	public interface IWork
	{
		void start();

		void stop();
	}
}
