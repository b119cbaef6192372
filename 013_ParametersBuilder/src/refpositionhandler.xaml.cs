using Utilities;

namespace ParametersBuilder
{
}
