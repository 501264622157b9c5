namespace Galvabex.Tests.Data;
