// Reads the welcome on the page for the next start's splash: [language, title], or null when the
// page shows no welcome.
export function read() {
    const welcome = document.querySelector(".welcome");
    if (!welcome) {
        return null;
    }
    const title = welcome.querySelector(".welcome-menu :is(h1, h2, h3, h4, h5, h6)")?.textContent?.trim() || document.title;
    return [document.documentElement.lang || navigator.language, title];
}

// Tells the app whether the system's look is dark: answers it now, and calls SystemLookChanged at
// each change.
export function followTheSystemLook(app) {
    const dark = matchMedia("(prefers-color-scheme: dark)");
    dark.onchange = () => app.invokeMethodAsync("SystemLookChanged", dark.matches).catch(() => { });
    return dark.matches;
}
