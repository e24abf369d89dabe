/*
 * Runs DoWork handlers one after another, each on a new BackgroundWorker whose completion starts
 * the next queued handler. Queued tasks wait until PerformNextTask is first called to start the
 * chain. An immediate task starts at once and, when it finishes, also pulls from the same queue.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;

namespace TalroRio.Core
{
	public class Worker
	{
		public BackgroundWorker BackgroundWorker;
		public List<DoWorkEventHandler> Tasks;

		public Worker()
		{
			Tasks = new List<DoWorkEventHandler>();
			BackgroundWorker = new BackgroundWorker();
		}

		public void EnqueueTask(DoWorkEventHandler work, bool immediate = false)
		{
            if (immediate)
            {                                
                // The previous worker is replaced, not stopped, so it may still be running.
                BackgroundWorker = new BackgroundWorker();
                BackgroundWorker.DoWork += work;
                BackgroundWorker.RunWorkerCompleted += PerformNextTask;
                BackgroundWorker.RunWorkerAsync();
            }
            else
            {
                Tasks.Add(work);
            }
		}

		public void PerformNextTask(object sender, RunWorkerCompletedEventArgs e)
		{
			// An empty queue ends the chain; tasks queued later wait for another call.
			if(Tasks.Count > 0)
			{
				Thread.Sleep(10);

				BackgroundWorker = new BackgroundWorker();
				BackgroundWorker.DoWork += Tasks[0];

				Tasks.RemoveAt(0);
				BackgroundWorker.RunWorkerCompleted += PerformNextTask;

				BackgroundWorker.RunWorkerAsync();
			}
		}
	}
}
