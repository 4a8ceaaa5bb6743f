using TELTATRA.Extensions;

// Throws inside a nested lock, then takes the same lock again.
await new Win911AsyncLockTest(new AsyncLockFactory()).TestWithException();
