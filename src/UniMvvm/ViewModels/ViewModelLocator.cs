/*
 * One shared instance that resolves a type through UniMvvmEngine, cast to T.
 */
namespace UniMvvm.ViewModels
{
    public class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; } = new ViewModelLocator();

        public T Resolve<T>() => (T) UniMvvmEngine.Resolve(typeof(T));
    }
}
