/*
 * An exception that carries an error code and an HTTP status along with its message.
 */
using System.Net;
namespace FenriNor.Core;
public sealed class ApiException(string code,string message,HttpStatusCode status):Exception(message){public string Code=>code;public HttpStatusCode Status=>status;}
