using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Launcher.Tasks {
    internal enum TaskState {
        Waiting,
        Running,
        Done,
        Failed
    }

    /// <summary>
    /// A piece of work that Core runs off the UI thread, one at a time. A failure is kept in
    /// State and does not reach the queue.
    /// </summary>
    internal abstract class Task : INotifyPropertyChanged {
        private TaskState state;

        public TaskState State {
            get { return this.state; }
            private set {
                this.state = value;
                this.NotifyPropertyChanged();
            }
        }

        public void Run() {
            this.State = TaskState.Running;
            try {
                this.State = this.Execute() ? TaskState.Done : TaskState.Failed;
            } catch (Exception) {
                this.State = TaskState.Failed;
            }
        }

        /// <summary>
        /// Returns false when the work could not be done.
        /// </summary>
        protected abstract bool Execute();

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
