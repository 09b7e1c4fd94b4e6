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
