/*
 * Stand-in for InstagramApiSharp, which is not served here, with a plain stand-in for the sign-in
 * service: accounts come from the JSON file named by INSTA_ACCOUNTS (default accounts.json), read
 * at each request; challenge codes are "mailed" as a line on standard output; the session state is
 * a JSON string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using InstagramApiSharp.API;
using InstagramApiSharp.Classes;
using InstagramApiSharp.Logger;

namespace InstagramApiSharp.Classes
{
    public class UserSessionData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public enum InstaLoginResult { Exception, Success, BadPassword, InvalidUser, ChallengeRequired }

    public class ResultInfo
    {
        public string Message { get; set; }
    }

    public interface IResult<out T>
    {
        bool Succeeded { get; }
        T Value { get; }
        ResultInfo Info { get; }
    }

    internal record Result<T>(bool Succeeded, T Value, ResultInfo Info) : IResult<T>;

    public class InstaChallengeStepData
    {
        public string Email { get; set; }
        public string ContactPoint { get; set; }
    }

    public class InstaChallenge
    {
        public bool SubmitPhoneRequired { get; set; }
        public InstaChallengeStepData StepData { get; set; }
    }

    public class RequestDelay
    {
        private readonly double min;
        private readonly double max;

        private RequestDelay(double min, double max)
        {
            this.min = min;
            this.max = max;
        }

        public static RequestDelay FromSeconds(int min, int max) => new RequestDelay(min, max);

        internal Task Wait() => Task.Delay(TimeSpan.FromSeconds(min + Random.Shared.NextDouble() * (max - min)));
    }
}

namespace InstagramApiSharp.Logger
{
    public enum LogLevel { Exceptions }

    /* Writes the exceptions of requests to standard error. */
    public class DebugLogger
    {
        /// <summary>
        /// This stub ignores the log level; only the exceptions that requests catch are written.
        /// </summary>
        public DebugLogger(LogLevel logLevel)
        {
        }

        internal void LogException(Exception exception) => Console.Error.WriteLine("exception: " + exception.Message);
    }
}

namespace InstagramApiSharp.API.Builder
{
    public class InstaApiBuilder
    {
        private UserSessionData user;
        private DebugLogger logger;
        private RequestDelay delay;

        public static InstaApiBuilder CreateBuilder() => new InstaApiBuilder();

        public InstaApiBuilder SetUser(UserSessionData user)
        {
            this.user = user;
            return this;
        }

        public InstaApiBuilder UseLogger(DebugLogger logger)
        {
            this.logger = logger;
            return this;
        }

        public InstaApiBuilder SetRequestDelay(RequestDelay delay)
        {
            this.delay = delay;
            return this;
        }

        public IInstaApi Build() => new InstaApi(user, logger, delay);
    }
}

namespace InstagramApiSharp.API
{
    public interface IInstaApi
    {
        bool IsUserAuthenticated { get; }
        UserSessionData GetLoggedUser();
        Task<IResult<InstaLoginResult>> LoginAsync(bool isNewLogin);
        Task<IResult<InstaChallenge>> GetChallengeRequireVerifyMethodAsync();
        Task<IResult<InstaChallenge>> RequestVerifyCodeToEmailForChallengeRequireAsync(bool replay = false);
        Task<IResult<InstaLoginResult>> VerifyCodeForChallengeRequireAsync(string verifyCode);
        string GetStateDataAsString();
        void LoadStateDataFromString(string stateData);
    }

    /* The client and, behind it, the stand-in sign-in service. */
    internal class InstaApi : IInstaApi
    {
        private class Account : UserSessionData
        {
            public string Email { get; set; }
            public bool Challenge { get; set; }
        }

        private class State : UserSessionData
        {
            public bool Authenticated { get; set; }
        }

        private UserSessionData user;
        private readonly DebugLogger logger;
        private readonly RequestDelay delay;
        /* The last code mailed for the challenge. */
        private string code;

        internal InstaApi(UserSessionData user, DebugLogger logger, RequestDelay delay)
        {
            this.user = user;
            this.logger = logger;
            this.delay = delay;
        }

        public bool IsUserAuthenticated { get; private set; }

        public UserSessionData GetLoggedUser() => user;

        /// <summary>
        /// This stub ignores isNewLogin.
        /// </summary>
        public Task<IResult<InstaLoginResult>> LoginAsync(bool isNewLogin)
        {
            return Request(account =>
            {
                if (account == null)
                {
                    return Fail(InstaLoginResult.InvalidUser, "No account is named " + user.UserName);
                }
                if (account.Password != user.Password)
                {
                    return Fail(InstaLoginResult.BadPassword, "The password is wrong");
                }
                if (account.Challenge)
                {
                    return Fail(InstaLoginResult.ChallengeRequired, "Challenge required");
                }
                return Authenticated();
            });
        }

        public Task<IResult<InstaChallenge>> GetChallengeRequireVerifyMethodAsync()
        {
            return Request(account => Ok(new InstaChallenge
            {
                SubmitPhoneRequired = string.IsNullOrEmpty(account?.Email),
                StepData = new InstaChallengeStepData { Email = account?.Email }
            }));
        }

        /* A new random six-digit code replaces the last one and is mailed to the account. */
        public Task<IResult<InstaChallenge>> RequestVerifyCodeToEmailForChallengeRequireAsync(bool replay = false)
        {
            return Request(account =>
            {
                if (string.IsNullOrEmpty(account?.Email))
                {
                    return Fail<InstaChallenge>(null, "No e-mail address is known for " + user.UserName);
                }
                code = Random.Shared.Next(1000000).ToString("D6");
                // The library has Instagram send the code. This stub prints it to standard output
                // instead, where a reader of the output can pick it up.
                Console.WriteLine("mail to " + account.Email + ": code " + code);
                return Ok(new InstaChallenge { StepData = new InstaChallengeStepData { ContactPoint = account.Email } });
            });
        }

        /// <summary>
        /// Unlike the library, which lets Instagram check the code, this stub compares it exactly
        /// with the last code it printed. Before any code is requested, every attempt fails.
        /// </summary>
        public Task<IResult<InstaLoginResult>> VerifyCodeForChallengeRequireAsync(string verifyCode) => Request(account => code != null && verifyCode == code ? Authenticated() : Fail(InstaLoginResult.ChallengeRequired, "the code is not the one mailed"));

        public string GetStateDataAsString() => JsonSerializer.Serialize(new State { UserName = user.UserName, Password = user.Password, Authenticated = IsUserAuthenticated });

        public void LoadStateDataFromString(string stateData)
        {
            State state = JsonSerializer.Deserialize<State>(stateData);
            user = state;
            IsUserAuthenticated = state.Authenticated;
        }

        /* Waits the request delay, then answers from the user's account (null when unknown). */
        private async Task<IResult<T>> Request<T>(Func<Account, IResult<T>> answer)
        {
            // Unlike InstagramApiSharp, which sends requests to Instagram, this stub answers from
            // the local accounts file. The file is read again on each request, so edits take
            // effect at once. A missing or malformed file becomes a failed result with the
            // exception's message.
            await delay.Wait();
            try
            {
                string file = Environment.GetEnvironmentVariable("INSTA_ACCOUNTS") ?? "accounts.json";
                Account[] accounts = JsonSerializer.Deserialize<Account[]>(File.ReadAllText(file));
                return answer(accounts.FirstOrDefault(account => account.UserName == user.UserName));
            }
            catch (Exception exception)
            {
                logger.LogException(exception);
                return Fail<T>(default, exception.Message);
            }
        }

        private IResult<InstaLoginResult> Authenticated()
        {
            IsUserAuthenticated = true;
            return Ok(InstaLoginResult.Success);
        }

        private static IResult<T> Ok<T>(T value) => new Result<T>(true, value, new ResultInfo());

        private static IResult<T> Fail<T>(T value, string message) => new Result<T>(false, value, new ResultInfo { Message = message });
    }
}
