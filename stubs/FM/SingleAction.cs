// Stand-in for the FM core library, which no registry serves: the one-argument callback type.
namespace FM
{
    public delegate void SingleAction<T>(T p);
}
