using Ellemex.Recode.Helper.Tracers;

namespace Ellemex.Recode.Helper
{
}
