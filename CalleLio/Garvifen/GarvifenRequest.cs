/*
 * Two abstract bases for Garvifen JSON calls: one expects a data-less GarvifenResponse, the other
 * a GarvifenResponse<TData>. Both add the x-env-check header for test classes.
 */
using Sytazo.Net.Http;

namespace CalleLio.Garvifen;

internal abstract class GarvifenRequest : HttpJsonRequest<GarvifenResponse>
{
    protected GarvifenRequest(string url, bool isTestClass) : base(url)
    {
        if (isTestClass)
        {
            Header.Add("x-env-check", "check");
        }
    }
}

internal abstract class GarvifenRequest<TData> : HttpJsonRequest<GarvifenResponse<TData>>
{
    protected GarvifenRequest(string url, bool isTestClass) : base(url)
    {
        if (isTestClass)
        {
            Header.Add("x-env-check", "check");
        }
    }
}
