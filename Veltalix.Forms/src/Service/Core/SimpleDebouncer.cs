using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Veltalix.Forms.Service.Core
{
    /// <summary>
    /// Runs a search for typed text once the text has stayed unchanged for the interval, and shows
    /// the results unless newer text arrived meanwhile or the search failed (null). Non-empty
    /// texts shorter than the minimum are not searched; a cleared text is.
    /// </summary>
    public class SimpleDebouncer<T>
    {
        private CancellationToken CancellationToken { get; }

        private Func<string, Task<IEnumerable<T>>> AutoCompleteFunction { get; }

        private Func<IEnumerable<T>, Task> ShowAutocompleteUpdatesFunction { get; }

        private TimeSpan DebounceInterval { get; }

        private int MinLength { get; }

        private CancellationTokenSource Pending { get; set; }

        public SimpleDebouncer(CancellationToken autoCompleteCancellationToken, Func<string, Task<IEnumerable<T>>> autoCompleteFunction, Func<IEnumerable<T>, Task> showAutocompleteUpdatesFunction, TimeSpan debounceInterval, int minLength)
        {
            CancellationToken = autoCompleteCancellationToken;
            AutoCompleteFunction = autoCompleteFunction;
            ShowAutocompleteUpdatesFunction = showAutocompleteUpdatesFunction;
            DebounceInterval = debounceInterval;
            MinLength = minLength;
        }

        public async void Debounce(string text)
        {
            Pending?.Cancel();
            var pending = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken);
            Pending = pending;

            try
            {
                await Task.Delay(DebounceInterval, pending.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            if (text == null || text.Length > 0 && text.Length < MinLength)
            {
                return;
            }

            var results = await AutoCompleteFunction(text);

            if (results != null && !pending.IsCancellationRequested)
            {
                await ShowAutocompleteUpdatesFunction(results);
            }
        }
    }
}
