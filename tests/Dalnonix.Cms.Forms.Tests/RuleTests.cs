/*
 * The rules that every job rests on: content keys, the key route constraints, exception mapping,
 * the default problem code and service decoration.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

using Dalnonix.Cms.Forms.Content;
using Dalnonix.Cms.Forms.Core.Content;
using Dalnonix.Cms.Forms.DependencyInjection;
using Dalnonix.Cms.Forms.Problems;

namespace Dalnonix.Cms.Forms.Tests;

public class RuleTests
{
    /// <summary>
    /// A valid key shared by the tests below, written as 32 lowercase hex digits with no hyphens.
    /// </summary>
    private const string GoodKey = "3f2504e04f8941d39a0c0305e82c3301";

    /// <summary>
    /// The hyphenated row holds the same digits as GoodKey, so only the hyphens make it invalid.
    /// </summary>
    [Theory]
    [InlineData(GoodKey, true)]
    [InlineData("3f2504e0-4f89-41d3-9a0c-0305e82c3301", false)]
    [InlineData("00000000000000000000000000000000", false)]
    public void ContentKey_IsValid_TakesOnlyNonEmptyUnhyphenatedGuids(string key, bool expected)
    {
        Assert.Equal(expected, ContentKey.IsValid(key));
    }

    [Fact]
    public void ContentKey_Equals_IgnoresCase()
    {
        // Upper-casing the valid key changes only letter case, so a true result shows the
        // comparison ignores case.
        Assert.True(ContentKey.Equals(GoodKey, GoodKey.ToUpperInvariant()));
    }

    [Theory]
    [InlineData(FormKeyRouteConstraint.Key, GoodKey, true)]
    [InlineData(FormKeyRouteConstraint.Key, "not-a-key", false)]
    [InlineData(FormKeyRouteConstraint.Key, null, false)]
    [InlineData(SubmissionKeyRouteConstraint.Key, GoodKey, true)]
    [InlineData(SubmissionKeyRouteConstraint.Key, "not-a-key", false)]
    [InlineData(SubmissionKeyRouteConstraint.Key, null, false)]
    public void KeyRouteConstraints_MatchOnlyValidKeys(string constraint, string? value, bool expected)
    {
        // Any constraint string other than the form key falls to the submission constraint.
        IRouteConstraint routeConstraint = constraint == FormKeyRouteConstraint.Key ? new FormKeyRouteConstraint() : new SubmissionKeyRouteConstraint();
        var values = new RouteValueDictionary();
        // A null row leaves "key" out of the dictionary, so it tests a missing route value rather
        // than a stored null.
        if (value is not null)
        {
            values["key"] = value;
        }

        // No HttpContext or route is passed, so these rows expect Match to decide from the route
        // values alone.
        Assert.Equal(expected, routeConstraint.Match(null, null, "key", values, RouteDirection.IncomingRequest));
    }

    [Fact]
    public void ExceptionMapper_LaterMapperWins_AndNoMatchLeavesProblem()
    {
        // TeapotMapper is added after the default mappers, so the test checks that a later
        // registration overrides an earlier one.
        IServiceProvider services = CreateProblemServices(s => s.AddExceptionMapper<TeapotMapper>());
        var mapper = services.GetRequiredService<ExceptionMapper>();

        var mapped = new ProblemDetails { Status = 500 };
        mapper.MapException(new DefaultHttpContext(), new NotSupportedException(), mapped);
        // Status 418 can only come from TeapotMapper, since the problem started at 500.
        Assert.Equal(418, mapped.Status);

        var unmapped = new ProblemDetails { Status = 500, Detail = "kept" };
        // The assertions expect the status, the detail and the empty extensions to stay exactly as
        // they were.
        mapper.MapException(new DefaultHttpContext(), new InvalidOperationException(), unmapped);
        Assert.Equal(500, unmapped.Status);
        Assert.Equal("kept", unmapped.Detail);
        Assert.Empty(unmapped.Extensions);
    }

    [Fact]
    public void ProblemDetailsFactoryDecorator_GivesBadRequestTheInvalidModelCode()
    {
        // The factory comes from the same setup as the mappers, and the test expects a code only
        // on status 400.
        var factory = CreateProblemServices(_ => { }).GetRequiredService<ProblemDetailsFactory>();

        Assert.Equal(ProblemCodes.InvalidModel, factory.CreateProblemDetails(new DefaultHttpContext(), 400).ProblemCode());
        // A 404 problem must carry no "code" extension at all.
        Assert.False(factory.CreateProblemDetails(new DefaultHttpContext(), 404).Extensions.ContainsKey("code"));
    }

    [Fact]
    public void Decorate_WrapsAServiceRegisteredAsItsOwnClass()
    {
        // Greeting is registered as its own class with no interface, the case this test covers.
        var services = new ServiceCollection().AddSingleton<Greeting>();

        // After this call, resolving Greeting should give a LoudGreeting that wraps the original
        // registration.
        services.Decorate<Greeting, LoudGreeting>();

        Assert.Equal("HELLO", services.BuildServiceProvider().GetRequiredService<Greeting>().Text);
    }

    private static ServiceProvider CreateProblemServices(Action<IServiceCollection> addMappers)
    {
        var services = new ServiceCollection();
        // AddControllers supplies the ProblemDetailsFactory that the decorator test resolves.
        services.AddControllers();
        services.AddProblemDetailsExceptionMappers();
        // Test mappers are added after the defaults, so they are registered later.
        addMappers(services);
        return services.BuildServiceProvider();
    }

    private sealed class TeapotMapper : ExceptionMapper<NotSupportedException>
    {
        public override void MapException(HttpContext context, NotSupportedException exception, ProblemDetails problem) => problem.Status = 418;
    }

    private class Greeting
    {
        public virtual string Text => "hello";
    }

    private sealed class LoudGreeting(Greeting inner) : Greeting
    {
        public override string Text => inner.Text.ToUpperInvariant();
    }
}
