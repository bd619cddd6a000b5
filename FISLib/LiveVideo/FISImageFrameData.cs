/*
 * Owns one unmanaged buffer of width × height × bytes-per-pixel bytes. Resize frees the old buffer
 * before allocating a new one, so any pointer read from Data before a Resize must not be used
 * afterwards. Dispose, or else the finalizer, frees the buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace FISLib.LiveVideo
{
    /// <summary>
    /// 进程内模式下交给宿主的一帧图像，数据位于非托管内存，尺寸改变时重新分配
    /// </summary>
    public class FISImageFrameData : IDisposable
    {
        private readonly int _bytesPerPixel;

        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="isRgb">true为RGB（每像素3字节），false为BGRA（每像素4字节）</param>
        public FISImageFrameData(int width, int height, bool isRgb)
        {
            // Fixed for the object's lifetime; a later Resize keeps the pixel format.
            _bytesPerPixel = isRgb ? 3 : 4;
            Resize(width, height);
        }

        ~FISImageFrameData()
        {
            Release();
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// 数据的字节数
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// 数据地址
        /// </summary>
        public IntPtr Data { get; private set; }

        /// <summary>
        /// 改变尺寸并重新分配数据
        /// </summary>
        public void Resize(int width, int height)
        {
            Release();
            Width = width;
            Height = height;
            // For example, 1920×1080 RGB gives 1920 × 1080 × 3 = 6,220,800 bytes, and BGRA gives
            // 8,294,400.
            Size = width * height * _bytesPerPixel;
            // A size of 0 allocates nothing and leaves Data as IntPtr.Zero.
            Data = Size > 0 ? Marshal.AllocHGlobal(Size) : IntPtr.Zero;
        }

        public void Dispose()
        {
            Release();
            // The buffer is already freed, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            // The zero check makes Release repeatable: a second Dispose, or a finalizer run after
            // a release, frees nothing twice.
            if (Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Data);
                Data = IntPtr.Zero;
                // Width and Height keep their old values after a release; only Data and Size are
                // reset.
                Size = 0;
            }
        }
    }
}
