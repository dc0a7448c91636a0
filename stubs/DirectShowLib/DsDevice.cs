// Stand-in for DirectShowLib's DsDevice (device enumeration). Plain: it finds no devices here.
using System;

namespace DirectShowLib
{
    public class DsDevice : IDisposable
    {
        public string Name { get; }

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }

        public void Dispose()
        {
        }
    }
}
