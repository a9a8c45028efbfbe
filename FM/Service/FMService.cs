/*
 * Mobile service client built from request info and a service URL, adding nothing else.
 */
namespace FM.Service
{
	public class FMService : MobileServiceClient
	{
		public FMService(RequestInfo requestInfo, string serviceurl)
			: base(requestInfo, serviceurl)
		{
		}
	}
}
