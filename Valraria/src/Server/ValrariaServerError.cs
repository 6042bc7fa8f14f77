using Ensemble.Xbox.Support;

namespace Valraria.Server
{
    //
    // This is created when the Valraria API returns an error
    //
    public class ValrariaServerError : Ensemble.Xbox.Support.ApplicationException
    {
        /// <summary>
        /// The reason text is passed unchanged to the base exception, so whatever the API reported
        /// is what callers see.
        /// </summary>
        public ValrariaServerError(string reason) : base(reason)
        {
            // no other initialization here
        }
    }
}
