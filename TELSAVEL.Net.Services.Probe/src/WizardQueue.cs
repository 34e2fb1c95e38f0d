using System;
using System.Collections.Generic;

namespace TELSAVEL.Net.Services.Probe {
	
	/// <summary>
	/// Массив ассистентов выполняющих по очереди операции по открытию профилей.
	/// Ассистенты выполняются одновременно.
	/// </summary>
	public class WizardQueue<T> where T:iProfileWizard {
		
		public WizardQueue() {			
		}

		public void add(T task) {
			if (task == null)
				throw new ArgumentNullException("task");
			incoming.Enqueue(task);
		}

		/// <summary>
		/// true - Принимать новые задания из входящей очереди в работу
		/// </summary>
		public bool Active { get; set; }

		/// <summary>
		/// Всего заданий в очереди
		/// </summary>
		public int Count {
			get { return tasks.Count; }
		}

		/// <summary>
		/// Количество очередей выполнивших свои задания
		/// </summary>
		public int CompleteCount{
			get { return complete.Count; }
		}

		public bool tryPopComplete(out T dst) {
			dst = default(T);
			if (complete.Count == 0)
				return false;
			dst = complete.Dequeue();
			return true;
		}

		public void tick(int dt){
			// New tasks are taken only while Active; until then they wait in incoming.
			if (Active && incoming.Count != 0){
				tasks.AddRange(incoming);
				incoming.Clear();
			}
			// The index advances only when nothing is removed, so no task is skipped. A task that
			// completes during a tick moves out on the next tick.
			for (var a=0; a<tasks.Count;){
				var task=tasks[a];
				if (task.Complete){
					complete.Enqueue(task);
					tasks.RemoveAt(a);
				}
				else{
					task.tick(dt);
					++a;
				}
			}
		}

		Queue<T> incoming=new Queue<T>();  
		List<T> tasks=new List<T>();
		Queue<T> complete=new Queue<T>();
	}

}
