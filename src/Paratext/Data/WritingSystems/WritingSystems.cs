// The namespace that HtmlReferencesGenerator's using names; it calls nothing of it.
namespace Paratext.Data.WritingSystems
{
}
