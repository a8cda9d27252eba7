// Stand-in for XLabs (XLabs.Ioc, XLabs.Platform): only what TelvoZo calls. MediaPicker is the device's camera:
// TakePhotoAsync waits until the Launcher gives it an image file ("photo <file>") or the user presses back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace XLabs.Ioc
{
    public interface IResolver { T Resolve<T>() where T : class; }

    public class SimpleContainer
    {
        readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        public void Register<TInterface, TImplementation>() where TImplementation : class, TInterface, new() =>
            types[typeof(TInterface)] = typeof(TImplementation);
        public IResolver GetResolver() => new TypeResolver { types = types };

        class TypeResolver : IResolver // a new instance of the registered type at each call
        {
            internal Dictionary<Type, Type> types;
            public T Resolve<T>() where T : class => types.TryGetValue(typeof(T), out var t) ? (T)Activator.CreateInstance(t) : null;
        }
    }

    public static class Resolver
    {
        static IResolver resolver;
        public static void SetResolver(IResolver resolver) => Resolver.resolver = resolver;
        public static T Resolve<T>() where T : class =>
            (resolver ?? throw new InvalidOperationException("Resolver.SetResolver was not called")).Resolve<T>();
    }
}

namespace XLabs.Platform.Services.Media
{
    public enum CameraDevice { Front }

    public class CameraMediaStorageOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveMediaOnCapture { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
        public int? MaxPixelDimension { get; set; }
        public int? PercentQuality { get; set; }
    }

    public sealed class MediaFile
    {
        readonly byte[] bytes;
        public MediaFile(string path) { bytes = File.ReadAllBytes(path); }
        public Stream Source => new MemoryStream(bytes, false); // a new stream over the photo at each call
    }

    public interface IMediaPicker { Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options); }

    public class MediaPicker : IMediaPicker
    {
        static TaskCompletionSource<MediaFile> waiting;

        public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
        {
            waiting?.TrySetCanceled();
            waiting = new TaskCompletionSource<MediaFile>();
            return waiting.Task;
        }

        // device: true while the camera waits for the user
        public static bool IsWaiting => waiting != null;

        // device: the user takes the photo in this file, or (null) presses back: the capture is cancelled
        public static void Finish(string file)
        {
            var w = waiting ?? throw new InvalidOperationException("the camera is not open");
            var photo = file == null ? null : new MediaFile(file);
            waiting = null;
            if (photo == null) w.SetCanceled(); else w.SetResult(photo);
        }
    }
}
