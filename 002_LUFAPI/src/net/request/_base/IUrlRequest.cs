// Marker of a URL request component (written for the missing interface): nothing is called through it.
namespace LUFAPI.net.request._base {
  public interface IUrlRequest {
  }
}
