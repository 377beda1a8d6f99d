// Stand-in for the phone's Reactive Extensions (Microsoft.Phone.Reactive), handing on to System.Reactive;
// ObserveOnDispatcher observes on the stand-in UI thread.
using System.Reactive;
using System.Windows;
using Rx = System.Reactive.Linq.Observable;

namespace Microsoft.Phone.Reactive
{
    public static class Observable
    {
        public static Func<IObservable<TResult>> FromAsyncPattern<TResult>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, TResult> end)
            => Rx.FromAsyncPattern(begin, end);

        public static IObservable<TSource> ToObservable<TSource>(this IEnumerable<TSource> source) => Rx.ToObservable(source);

        public static IObservable<TSource> ObserveOnDispatcher<TSource>(this IObservable<TSource> source)
            => Rx.ObserveOn(source, Deployment.Current.Dispatcher.SynchronizationContext);

        public static Func<IObservable<Unit>> ToAsync(this Action action) => Rx.ToAsync(action);

        public static IObservable<TResult> Select<TSource, TResult>(this IObservable<TSource> source, Func<TSource, TResult> selector)
            => Rx.Select(source, selector);

        public static IObservable<TResult> SelectMany<TSource, TResult>(this IObservable<TSource> source, Func<TSource, IObservable<TResult>> selector)
            => Rx.SelectMany(source, selector);
    }
}
