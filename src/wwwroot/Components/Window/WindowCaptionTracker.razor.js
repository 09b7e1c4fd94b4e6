// Reports where the window may be dragged by: the height of the caption bar and the rectangles of
// the elements marked data-window-caption, as x, y, width, height in a row.
let watched = null;

export function track(dotnet) {
    stop();
    let queued = false;
    const place = () => {
        queued = false;
        const captions = [...document.querySelectorAll("[data-window-caption]")];
        const areas = [];
        let bar = 0;
        for (const caption of captions) {
            const box = caption.getBoundingClientRect();
            if (box.width === 0 || box.height === 0) {
                continue;
            }
            areas.push(box.x, box.y, box.width, box.height);
            if (box.y === 0) {
                bar = Math.max(bar, box.height);
            }
        }
        dotnet.invokeMethodAsync("Place", bar, areas).catch(() => { });
    };
    const ask = () => {
        if (!queued) {
            queued = true;
            requestAnimationFrame(place);
        }
    };
    const resizes = new ResizeObserver(ask);
    const observe = () => document.querySelectorAll("[data-window-caption]").forEach(caption => resizes.observe(caption));
    const mutations = new MutationObserver(() => { observe(); ask(); });
    mutations.observe(document.body, { childList: true, subtree: true, attributes: true, attributeFilter: ["data-window-caption"] });
    window.addEventListener("resize", ask);
    observe();
    ask();
    watched = { resizes, mutations, ask };
}

export function stop() {
    if (!watched) {
        return;
    }
    watched.resizes.disconnect();
    watched.mutations.disconnect();
    window.removeEventListener("resize", watched.ask);
    watched = null;
}
