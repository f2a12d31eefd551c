using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Connector.Containers
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>
    /// Wraps an unbounded channel. Run starts a loop that raises DataAdded for every item in the
    /// order it was added; Stop closes the channel and the loop ends once all items are delivered.
    /// </summary>
    public class ChannelContainer<T> : IDisposable
    {
        public Channel<T> channel;
        private Task _loop;
        private readonly CancellationTokenSource _cancellation = new();

        public event EventHandler<DataEventArgs<T>> DataAdded;

        public ChannelContainer()
        {
            channel = Channel.CreateUnbounded<T>();
        }

        /// <summary>
        /// Completes when the channel is stopped and, if Run was called, every item is delivered.
        /// </summary>
        public Task IsComplete => _loop ?? channel.Reader.Completion;

        public async Task AddData(T item)
        {
            await channel.Writer.WriteAsync(item).ConfigureAwait(false);
        }

        public void Run()
        {
            var reader = channel.Reader;
            var token = _cancellation.Token;
            _loop = Task.Run(async () =>
            {
                await foreach (var item in reader.ReadAllAsync(token).ConfigureAwait(false))
                {
                    DataAdded?.Invoke(this, new DataEventArgs<T>(item));
                }
            });
        }

        public void Stop()
        {
            channel.Writer.TryComplete();
        }

        /// <summary>
        /// Closes the current channel and opens a fresh one; a running loop moves to the new one.
        /// </summary>
        public void Restart()
        {
            Stop();
            channel = Channel.CreateUnbounded<T>();
            if (_loop != null)
                Run();
        }

        public void Dispose()
        {
            Stop();
            _cancellation.Cancel();
        }
    }
}
